/*
 * Jobs on a registered scanner, through IJobManager on the running service: two jobs with other
 * formats, naming schemes and separation settings are saved, read back unchanged and one is deleted.
 */
using System;
using DcpServer;
using DocumentCapture.Core;
using Xunit;

namespace Jobs.Tests
{
    /// <summary>
    /// Joining the "service" collection gives this class the same Service fixture, and so the same
    /// registered scanner, as the other job tests; xunit runs the tests of one collection one after
    /// another, so no other test changes the job count between the reads below.
    /// </summary>
    [Collection("service")]
    public class JobTests
    {
        private readonly Service service;

        public JobTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void TwoJobsAreSavedReadBackAndOneDeleted()
        {
            Guid sid = service.Scanner.Id;
            // The count read after both CreateJob calls grows only by the two SaveJob calls, so
            // creating a job does not store it; the Id it carries is the key for GetJobInfoFromUid
            // and DeleteJob.
            JobInfo pdf = service.Jobs.CreateJob(sid);
            pdf.Name = "Invoices";
            pdf.PanelJobIndex = 2;
            pdf.ScanSettings.Resolution = 300;
            pdf.ScanSettings.ImageType = ImageType.Gray;
            pdf.SaveSettings.FileFormat = SaveFormat.PDF;
            pdf.SaveSettings.PDF_CompressionType = 8;
            pdf.SaveSettings.PDF_MaxPageNumber = 5;
            pdf.SaveSettings.PDF_AllowPrint = false;
            pdf.SaveSettings.PDF_UseOpenPassword = true;
            pdf.SaveSettings.PDF_OpenPassword = "secret";
            pdf.SaveSettings.NameSettings.FileNameType = FileNameType.Prefix;
            pdf.SaveSettings.NameSettings.FilePrefix = "inv";
            pdf.SaveSettings.NameSettings.CounterDigit = 6;
            pdf.SaveSettings.JobSeparationSettings.UseJobSeparation = true;
            pdf.SaveSettings.JobSeparationSettings.JobSeparationType = JobSeparationType.FixedPage;
            pdf.SaveSettings.JobSeparationSettings.FixedPageCount = 3;

            JobInfo tiff = service.Jobs.CreateJob(sid);
            tiff.Name = "Letters";
            tiff.SaveSettings.FileFormat = SaveFormat.MultiTiff;
            tiff.SaveSettings.Tiff_BWCompressionType = 2;
            tiff.SaveSettings.JPEG_Quality = 60;
            tiff.SaveSettings.NameSettings.DateFormat = DateFormat.YYYY_MM_DD;
            tiff.SaveSettings.NameSettings.TimeFormat = TimeFormat.HH_MM_SS;
            tiff.SaveSettings.NameSettings.CounterStartNumber = 100;
            tiff.SaveSettings.JobSeparationSettings.UseJobSeparation = true;
            tiff.SaveSettings.JobSeparationSettings.JobSeparationType = JobSeparationType.BlankPage;

            // The count is read just before saving, so the asserts hold whatever jobs the scanner
            // already has.
            int count = service.Jobs.GetJobCount(sid);
            service.Jobs.SaveJob(sid, pdf);
            service.Jobs.SaveJob(sid, tiff);
            Assert.Equal(count + 2, service.Jobs.GetJobCount(sid));

            // Comparing DataContractSerializer XML checks every serialized member at once,
            // including the nested save, name and separation settings, without JobInfo defining
            // equality.
            Assert.Equal(Service.Xml(pdf), Service.Xml(service.Jobs.GetJobInfoFromUid(sid, pdf.Id)));
            // GetJobInfo takes a zero-based position and the test expects saved jobs to be
            // appended in order: with 3 earlier jobs, pdf sits at 3 and tiff at 4, which is count
            // + 1.
            Assert.Equal(Service.Xml(tiff), Service.Xml(service.Jobs.GetJobInfo(sid, count + 1)));

            service.Jobs.DeleteJob(sid, pdf.Id);
            Assert.Equal(count + 1, service.Jobs.GetJobCount(sid));
            Assert.Null(service.Jobs.GetJobInfoFromUid(sid, pdf.Id));
            // Deleting tiff as well leaves the scanner with only the jobs it had before the test.
            service.Jobs.DeleteJob(sid, tiff.Id);
        }
    }
}
