/*
 * Backup and restore of the service's data through IDocumentCaptureService: a job and a
 * destination deleted after a backup are back, unchanged, once the backup is restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DcpServer;
using Xunit;

namespace Jobs.Tests
{
    /// <summary>
    /// Tests in the "service" collection share one Service fixture and run one after another, so no
    /// other test in it changes this state mid-test.
    /// </summary>
    [Collection("service")]
    public class BackupTests
    {
        private readonly Service service;

        public BackupTests(Service service)
        {
            this.service = service;
        }

        [Fact]
        public void RestoreBringsBackTheBackedUpState()
        {
            Guid sid = service.Scanner.Id;
            JobInfo job = service.Jobs.CreateJob(sid);
            job.Name = "Kept";
            job.Description = "Kept over a restore";
            job.PanelJobIndex = 5;
            service.Jobs.SaveJob(sid, job);
            // The job is read back after saving, so the later comparison uses the stored form
            // rather than the object built here.
            job = service.Jobs.GetJobInfoFromUid(sid, job.Id);
            Guid folder = service.Jobs.GetDestinationTypes().Single(t => t.Name == "Folder").TypeId;
            Dictionary<string, string> destination = service.Jobs.CreateDestinationSetting(sid, folder);
            // A new destination setting carries its own id, as a string, under "Id".
            Guid id = new Guid(destination["Id"]);
            destination["TargetFolder"] = "/tmp/kept";
            service.Jobs.SaveDestinationSettings(sid, folder, id, destination);

            string backup = service.Dcps.CreateBackupData();
            service.Jobs.DeleteJob(sid, job.Id);
            service.Jobs.DeleteDestinationSetting(sid, folder, id);
            // The job is gone before the restore, so finding it afterwards shows that the restore
            // brought it back.
            Assert.Null(service.Jobs.GetJobInfoFromUid(sid, job.Id));

            service.Dcps.RestoreSystemFromBackupData(backup);
            Assert.Equal(Service.Xml(job), Service.Xml(service.Jobs.GetJobInfoFromUid(sid, job.Id)));
            // Exactly one Folder destination exists after the restore: the one backed up, with the
            // same settings dictionary.
            Assert.Equal(new[] { id }, service.Jobs.GetDestinations(sid, folder));
            Assert.Equal(destination, service.Jobs.GetDestinationSettings(sid, folder, id));

            // Data that is no backup is refused with a fault, and the restored state stays.
            Assert.Throws<System.ServiceModel.FaultException>(() => service.Dcps.RestoreSystemFromBackupData(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
            Assert.Equal(Service.Xml(job), Service.Xml(service.Jobs.GetJobInfoFromUid(sid, job.Id)));

            // The job and destination are removed again because the service instance is shared
            // with the other tests of the collection.
            service.Jobs.DeleteJob(sid, job.Id);
            service.Jobs.DeleteDestinationSetting(sid, folder, id);
        }
    }
}
