/*
 * Running a saved job through the running service: ExecuteJob starts JobRunner.exe /SvJob, the
 * scanner stand-in scans the page images put in $DCPS_SCAN_INPUT, the files are saved in the job's
 * format and naming scheme and handed to a folder destination, and the runner's end entry lands in
 * the scanner's scanner.log. Also: the service's limit of running jobs, and an unknown job or scanner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DcpServer;
using DocumentCapture.Core;
using Service.Tests;
using Xunit;

namespace RunJob.Tests
{
    public class RunJobTests : IDisposable
    {
        private const string Address = "127.0.0.62";
        private static readonly string Input = ScannerWithFolder.Input;

        private readonly ScannerWithFolder setup = new ScannerWithFolder(Address, "runjob-tests", "scans");
        private readonly IDocumentCaptureService dcps = ScannerWithFolder.Open<IDocumentCaptureService>("DocumentCaptureService");

        public void Dispose()
        {
            foreach (string file in Directory.GetFiles(Input, "runjob-*").Concat(new[] { Path.Combine(Input, "hold") }))
            {
                File.Delete(file);
            }
            setup.Dispose();
        }

        private JobInfo SaveJob(SaveFormat format, string prefix, bool date, int digits, int start)
        {
            JobInfo job = setup.Jobs.CreateJob(setup.Scanner.Id);
            job.Name = prefix + " job";
            job.DestinationTypeId = setup.FolderType;
            job.DestinationId = setup.Folder;
            job.SaveSettings.FileFormat = format;
            job.SaveSettings.NameSettings.FileNameType = FileNameType.Prefix;
            job.SaveSettings.NameSettings.FilePrefix = prefix;
            job.SaveSettings.NameSettings.UseDateTime = date;
            job.SaveSettings.NameSettings.DateFormat = DateFormat.YYYYMMDD;
            job.SaveSettings.NameSettings.TimeFormat = TimeFormat.None;
            job.SaveSettings.NameSettings.CounterDigit = digits;
            job.SaveSettings.NameSettings.CounterStartNumber = start;
            setup.Jobs.SaveJob(setup.Scanner.Id, job);
            return job;
        }

        /// <summary>
        /// The scanner.log fields (time, type, qualifier, uri, scanner, job, ticket, pages, "", error)
        /// of the job's end entries, waited for up to a minute until there are as many as asked.
        /// </summary>
        private List<string[]> WaitForEndEntries(Guid jobId, int count)
        {
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "DCPS", "Scanners", setup.Scanner.Id.ToString(), "Logs", "scanner.log");
            Stopwatch watch = Stopwatch.StartNew();
            while (true)
            {
                List<string[]> entries = (File.Exists(log) ? File.ReadAllLines(log) : new string[0]).Select(l => l.Split('\t'))
                    .Where(f => f[5] == jobId.ToString("N") && f[2] != "32769").ToList();
                if (entries.Count >= count || watch.Elapsed.TotalSeconds > 60)
                {
                    return entries;
                }
                Thread.Sleep(250);
            }
        }

        private static void PutPages(int count)
        {
            for (int i = 1; i <= count; i++)
            {
                using (Bitmap page = new Bitmap(170, 220))
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 20, 20 * i, 100, 10);
                    page.Save(Path.Combine(Input, "runjob-" + i + ".png"), ImageFormat.Png);
                }
            }
        }

        [Fact]
        public void AMultiPageTiffJobScansThreePagesIntoTheDestinationFolder()
        {
            PutPages(3);
            JobInfo tiff = SaveJob(SaveFormat.MultiTiff, "let", true, 2, 7);

            Assert.Equal(0, setup.Jobs.ExecuteJob(setup.Scanner.Id, tiff.Id, Address, string.Empty));
            string[] entry = WaitForEndEntries(tiff.Id, 1).Single();

            // Ended well (Information, 0x8004) with three pages and no error.
            Assert.Equal(new[] { "2", "32772", "\"" + Address + "\"", "3", "\"\"" }, new[] { entry[1], entry[2], entry[3], entry[7], entry[9] });

            // Prefix, date (a file-level date is followed by "_") and counter, as the job's scheme says.
            string tiffName = "let" + DateTime.Now.ToString("yyyyMMdd") + "_07.tif";
            Assert.Equal(new[] { tiffName }, Directory.GetFiles(setup.Output).Select(Path.GetFileName));
            using (Image image = Image.FromFile(Path.Combine(setup.Output, tiffName)))
            {
                Assert.Equal(ImageFormat.Tiff.Guid, image.RawFormat.Guid);
                Assert.Equal(3, image.GetFrameCount(FrameDimension.Page));
            }
        }

        [Fact]
        public void MoreRunningJobsThanTheServiceAllowsAreRefused()
        {
            // The stand-in holds every scan while a "hold" file lies in its input setup.Folder.
            string hold = Path.Combine(Input, "hold");
            JobInfo job = SaveJob(SaveFormat.PDF, "held", false, 3, 1);
            int max = int.Parse(dcps.GetServiceStatus()["MaxAllowedScanningProcess"]);
            File.WriteAllText(hold, string.Empty);
            try
            {
                for (int i = 0; i < max; i++)
                {
                    Assert.Equal(0, setup.Jobs.ExecuteJob(setup.Scanner.Id, job.Id, Address, string.Empty));
                }
                Assert.Equal(-1, setup.Jobs.ExecuteJob(setup.Scanner.Id, job.Id, Address, string.Empty));
            }
            finally
            {
                File.Delete(hold);
            }
            // With no pages in the feeder the held jobs end with an error and free their places.
            Assert.Equal(max, WaitForEndEntries(job.Id, max).Count(f => f[2] == "32771" && f[9] == "\"ErrorNoDocument\""));
            Assert.Equal("0", dcps.GetServiceStatus()["CurrentScanProcesses"]);
        }

        [Fact]
        public void AnUnknownJobEndsWithAnErrorAndAnUnknownScannerIsAFault()
        {
            Guid unknown = Guid.NewGuid();
            Assert.Equal(0, setup.Jobs.ExecuteJob(setup.Scanner.Id, unknown, Address, string.Empty));
            string[] entry = WaitForEndEntries(unknown, 1).Single();
            Assert.Equal(new[] { "1", "32771", "0" }, new[] { entry[1], entry[2], entry[7] });
            Assert.Contains("No such job", entry[9]);

            FaultException fault = Assert.ThrowsAny<FaultException>(() => setup.Jobs.ExecuteJob(Guid.NewGuid(), unknown, Address, string.Empty));
            Assert.Equal("Can't find specified scanner", fault.Message);
        }
    }
}
