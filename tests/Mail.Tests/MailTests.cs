/*
 * Mail, user groups and reports, tried as a user of the running service would: SMTP settings
 * point at the test's own SMTP server (Smtp), groups with addresses and monitored scanners are
 * created through the user group service, and each job is seen by the mail it delivers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DcpServer;
using Xunit;

namespace Mail.Tests
{
    /// <summary>
    /// One Smtp fixture serves every test of this class, so they share one SMTP server and one
    /// maildir, and the service's mail settings come back only after the last test; each test mails
    /// to addresses built from fresh Guids so it finds only its own messages.
    /// </summary>
    public class MailTests : IClassFixture<Smtp>
    {
        private readonly Smtp smtp;
        /// <summary>
        /// xunit makes a new instance of the class for each test, so every test opens its own
        /// channels.
        /// </summary>
        private readonly IScannerUserGroupManager groups = Smtp.Open<IScannerUserGroupManager>("UserGroupManager");
        private readonly IScannerManager scanners = Smtp.Open<IScannerManager>("ScannerManager");

        public MailTests(Smtp smtp)
        {
            this.smtp = smtp;
        }

        /// <summary>
        /// Name and address both come from the group's own Id, so groups from different tests or
        /// runs do not clash on the name check or share mail.
        /// </summary>
        private ScannerUserGroup SaveGroup(Guid[] monitored, params NotificationInfo[] notifications)
        {
            ScannerUserGroup group = groups.CreateGroupSettings();
            group.Name = "mailtest-" + group.Id.ToString("N");
            // The address is saved with a trailing separator and space, while the reports asserted
            // below are looked for under the bare form that Address returns.
            group.EmailAddress = group.Id.ToString("N") + "@localhost; ";
            group.MonitoredScanner = monitored;
            group.Notifications = notifications;
            groups.SaveGroupSettings(group);
            return group;
        }

        private static NotificationInfo Notify(ScheduleType schedule, params int[] types)
        {
            NotificationInfo notification = new NotificationInfo { NotificationTypes = types };
            // Schedule is set on the object that NotificationInfo creates; today's weekday with
            // hour 0 makes a Weekly schedule due today, which the periodic report test relies on.
            notification.Schedule.NotificationScheduleType = schedule;
            notification.Schedule.DayOfWeek = DateTime.Now.DayOfWeek;
            notification.Schedule.Hour = 0;
            return notification;
        }

        private static string Address(ScannerUserGroup group)
        {
            return group.Id.ToString("N") + "@localhost";
        }

        private ScannerUserGroup Listed(Guid id)
        {
            // Groups can only be read by position, so every index from 0 to count - 1 is read;
            // Single fails if the id is missing or listed twice.
            return Enumerable.Range(0, groups.GetGroupCount()).Select(groups.GetGroupSettings).Single(g => g.Id == id);
        }

        [Fact]
        public void ServiceSettingsAreKept()
        {
            // The fixture's constructor pointed SmtpPort at the local server's port, so this
            // checks that the setting was stored.
            Assert.Equal(smtp.Port, smtp.Service.GetEmailSettings().SmtpPort);

            // The old administrator info is put back in finally, so a failing assert does not
            // leave the test's values on the service.
            AdministratorInfo old = smtp.Service.GetAdministratorInfo();
            smtp.Service.SetAdministratorInfo(new AdministratorInfo { EmailAddress = "admin@localhost", RemoteLoginIpAddresses = "127.0.0.1" });
            try
            {
                Assert.Equal("admin@localhost", smtp.Service.GetAdministratorInfo().EmailAddress);
            }
            finally
            {
                smtp.Service.SetAdministratorInfo(old);
            }
        }

        [Fact]
        public void SendEmailArrives()
        {
            string to = Guid.NewGuid().ToString("N") + "@localhost";
            // The spaces around the first recipient check that addresses are trimmed; the body
            // holds a backslash followed by n, not a newline, and the assert below expects a real
            // line break there.
            smtp.Service.SendEmail(new[] { " " + to + " ", "copy-" + to }, "Hello " + to, "line one\\nline two");

            // Both recipients' X-RcptTo lines contain to, so Single expects the two of them in one
            // delivered message.
            string mail = smtp.To(to).Single();
            Assert.Contains("Subject: Hello " + to, mail);
            Assert.Contains("copy-" + to, mail);
            // Carriage returns are dropped because mail lines end in CR LF.
            Assert.Contains("line one\nline two", mail.Replace("\r", ""));
        }

        [Fact]
        public void GroupsAreCreatedListedSavedAndRemoved()
        {
            int count = groups.GetGroupCount();
            ScannerUserGroup first = SaveGroup(new Guid[0], Notify(ScheduleType.OnEvent, 2));
            // The monitored id here is a random Guid, not a registered scanner; the check below
            // expects it to be kept as given.
            ScannerUserGroup second = SaveGroup(new[] { Guid.NewGuid() }, Notify(ScheduleType.OnEvent, 3));
            try
            {
                Assert.Equal(count + 2, groups.GetGroupCount());
                Assert.Equal(second.MonitoredScanner, Listed(second.Id).MonitoredScanner);

                first.EmailAddress = "changed@localhost";
                groups.SaveGroupSettings(first);
                // Saving an existing Id changes that group in place, so the count stays at count +
                // 2.
                Assert.Equal(count + 2, groups.GetGroupCount());
                Assert.Equal("changed@localhost", Listed(first.Id).EmailAddress);

                ScannerUserGroup sameName = groups.CreateGroupSettings();
                sameName.Name = first.Name;
                // A new group under an existing name is refused with a fault whose code is
                // SameNameItem, and the count shows that nothing was added.
                Assert.Equal("SameNameItem", Assert.Throws<FaultException>(() => groups.SaveGroupSettings(sameName)).Code.Name);
                Assert.Equal(count + 2, groups.GetGroupCount());
            }
            finally
            {
                // Removing both groups in finally lets the assert after the block check that the
                // count returns to its first value.
                groups.RemoveGroupSettings(first.Id);
                groups.RemoveGroupSettings(second.Id);
            }
            Assert.Equal(count, groups.GetGroupCount());
        }

        private ScannerInfo SaveScanner()
        {
            ScannerInfo scanner = scanners.Create();
            // The name takes the first 8 hex digits of the scanner's Id; the scanner is saved
            // without Connect, with an empty capability object.
            scanner.Name = "mailtest-" + scanner.Id.ToString("N").Substring(0, 8);
            scanner.Address = "127.0.0.1";
            scanner.DriverName = scanners.GetInstalledDriver()[0];
            scanner.Capbility = new ScannerCapability();
            scanners.Save(scanner);
            return scanner;
        }

        /// <summary>
        /// A job to a folder destination of its own; both are named after the folder's last part.
        /// </summary>
        private JobInfo SaveFolderJob(IJobManager jobs, Guid scannerId, string targetFolder)
        {
            // The destination setting is created, filled and saved under its own Id before the job
            // refers to it by type id and destination id.
            Guid folderType = jobs.GetDestinationTypes().Single(t => t.Name == "Folder").TypeId;
            Dictionary<string, string> setting = jobs.CreateDestinationSetting(scannerId, folderType);
            setting["Name"] = Path.GetFileName(targetFolder);
            setting["TargetFolder"] = targetFolder;
            jobs.SaveDestinationSettings(scannerId, folderType, new Guid(setting["Id"]), setting);

            JobInfo job = jobs.CreateJob(scannerId);
            job.Name = "mail" + Path.GetFileName(targetFolder);
            job.DestinationTypeId = folderType;
            job.DestinationId = new Guid(setting["Id"]);
            jobs.SaveJob(scannerId, job);
            return job;
        }

        [Fact]
        public void JobReportsOfARunGoToTheGroupsMonitoringTheScanner()
        {
            // The scanner stand-in scans the page images of the service's DCPS_SCAN_INPUT.
            string input = Environment.GetEnvironmentVariable("DCPS_SCAN_INPUT");
            Assert.False(string.IsNullOrEmpty(input), "DCPS_SCAN_INPUT names the stand-in's input folder, as for the service");
            Directory.CreateDirectory(input);
            // A fresh folder under the temp path per run keeps the output of runs apart; it is
            // deleted with everything in it in finally.
            string output = Path.Combine(Path.GetTempPath(), "mailtests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(output);
            for (int i = 1; i <= 2; i++)
            {
                // Two blank 170 by 220 PNG pages, so the success report below expects "pages 2".
                using (Bitmap page = new Bitmap(170, 220))
                {
                    page.Save(Path.Combine(input, "mailtest-" + i + ".png"), ImageFormat.Png);
                }
            }
            // A file where the failing job's folder should be: the folder destination cannot make it.
            File.WriteAllText(Path.Combine(output, "taken"), string.Empty);

            IJobManager jobs = Smtp.Open<IJobManager>("JobManager");
            ScannerInfo scanner = SaveScanner();
            // The monitoring group watches the new scanner; the other group subscribes to more
            // notification types but watches only a random id, so it should get no report.
            ScannerUserGroup monitoring = SaveGroup(new[] { scanner.Id }, Notify(ScheduleType.OnEvent, 2, 3));
            ScannerUserGroup other = SaveGroup(new[] { Guid.NewGuid() }, Notify(ScheduleType.OnEvent, 1, 2, 3));
            try
            {
                // good writes into a scans folder that does not exist yet, while failing targets
                // the path of the file written above.
                JobInfo good = SaveFolderJob(jobs, scanner.Id, Path.Combine(output, "scans"));
                JobInfo failing = SaveFolderJob(jobs, scanner.Id, Path.Combine(output, "taken"));

                // The runner's end entry makes the report: ended well, with the pages scanned.
                Assert.Equal(0, jobs.ExecuteJob(scanner.Id, good.Id, scanner.Address, string.Empty));
                // Waits up to 60 seconds for one message to the monitoring group's address.
                string report = smtp.To(Address(monitoring), 1, 60).Single();
                Assert.Contains("Job execution successfully completed.", report.Split('\n').Single(l => l.StartsWith("Subject:")));
                Assert.Contains("mailscans", report);
                Assert.Contains("pages 2", report);

                // Ended with the destination's error (its text names the folder on its second line),
                // which the report reads under the name the runner writes it.
                Assert.Equal(0, jobs.ExecuteJob(scanner.Id, failing.Id, scanner.Address, string.Empty));
                // Two messages have now reached the address; the one that is not the earlier
                // report is the error report.
                string error = smtp.To(Address(monitoring), 2, 60).Single(m => m != report);
                Assert.Contains("Job error occurred.", error.Split('\n').Single(l => l.StartsWith("Subject:")));
                Assert.Contains("mailtaken", error);
                List<string> lines = error.Replace("\r", "").Split('\n').ToList();
                // The line right after the one holding "ErrorReason " must be exactly the folder
                // path.
                Assert.Equal(Path.Combine(output, "taken"), lines[lines.FindIndex(l => l.Contains("ErrorReason ")) + 1]);

                // A short 2-second wait is enough here, as both reports have already arrived at
                // the monitoring address.
                Assert.Empty(smtp.To(Address(other), 1, 2));
            }
            finally
            {
                groups.RemoveGroupSettings(monitoring.Id);
                groups.RemoveGroupSettings(other.Id);
                scanners.Remove(scanner);
                foreach (string file in Directory.GetFiles(input, "mailtest-*"))
                {
                    File.Delete(file);
                }
                Directory.Delete(output, true);
            }
        }

        [Fact]
        public void PeriodicReportsAreMailedWhenDue()
        {
            // A job of today, after the period of the report.
            ScannerInfo scanner = SaveScanner();
            // The entry carries this scanner's address and Id, with fresh Guids for the other ids,
            // and is written through the service as a log entry.
            smtp.Service.WriteLogEntry(new DCPSEventLogEntry(DcpEventLogEntryType.Information, "Scanner", (int)JobEventQualifies.EndSuccess, scanner.Address, scanner.Id, Guid.NewGuid(), Guid.NewGuid(), string.Empty), false);

            // A group saved now has its last daily report a day back and its last weekly report,
            // on today's weekday, a week back; at hour 0 both periods are due at the next tick.
            ScannerUserGroup group = SaveGroup(new[] { scanner.Id }, Notify(ScheduleType.Daily, 4, 5, 6), Notify(ScheduleType.Weekly, 6));
            try
            {
                // Waits up to 30 seconds for two messages, one daily and one weekly report; the
                // count assert fails if either is missing.
                List<string> reports = smtp.To(Address(group), 2, 30);
                Assert.Equal(2, reports.Count);
                string daily = reports.Single(m => m.Contains("Subject: Daily Scan Report"));
                Assert.Contains("Subject: Weekly Scan Report", reports.Single(m => m != daily));
                Assert.Contains("Scanner name " + scanner.Name, daily);
                Assert.Contains("Number of jobs that succeeded 0", daily);
            }
            finally
            {
                groups.RemoveGroupSettings(group.Id);
                scanners.Remove(scanner);
            }
        }

        /// <summary>
        /// Records each report's period as month-day..month-day; Task must be set before Send is
        /// called, and the data passed in is not used.
        /// </summary>
        private class Periods : DCPServerService.IReportLogListener
        {
            public readonly List<string> Sent = new List<string>();
            public DCPServerService.ReportTask Task;

            public void Send(object data)
            {
                Sent.Add(Task.FromDate.ToString("MM-dd") + ".." + Task.ToDate.ToString("MM-dd"));
            }
        }

        [Fact]
        public void MonthlyReportsOnDay31FollowOneAnotherWhenTheyAreDue()
        {
            // Last reported on the 31st of January at 9; February's report ends on the 28th.
            ScheduleInfo schedule = new ScheduleInfo { NotificationScheduleType = ScheduleType.Monthly, Day = 31, Hour = 9 };
            // The time of the last report is given as local time converted to UTC.
            DCPServerService.ReportTask task = new DCPServerService.ReportTask(Guid.NewGuid(), new DateTime(2026, 1, 31, 9, 0, 0, DateTimeKind.Local).ToUniversalTime(), schedule, null, new int[0]);
            Periods periods = new Periods { Task = task };
            task.AddLogListener(periods);

            // With the report day 31 and February having 28 days, February's report ends on its
            // last day; at 10 on the 28th of March that report is due but March's is not, so
            // exactly one period is sent.
            task.OnPeriod(new DateTime(2026, 3, 28, 10, 0, 0), TimeSpan.MaxValue);
            Assert.Equal(new[] { "01-31..02-28" }, periods.Sent);
            // On the 31st of March after 9 the March report falls due, and its period starts where
            // February's ended, on the 28th, not on day 31.
            task.OnPeriod(new DateTime(2026, 3, 31, 10, 0, 0), TimeSpan.MaxValue);
            Assert.Equal(new[] { "01-31..02-28", "02-28..03-31" }, periods.Sent);
        }

        [Fact]
        public void ReportsCountThePagesOfTheirOwnPeriod()
        {
            // The entries are one day apart with page counts 3 and 4; each one-day range holds
            // only its own entry, and the second shows that a job that ended with an error still
            // counts its pages.
            DcpServer.Reporting.ReportManager manager = new DcpServer.Reporting.ReportManager(Guid.NewGuid());
            DateTime day = new DateTime(2026, 3, 2, 12, 0, 0, DateTimeKind.Utc);
            manager.AddLogEntry(day, DcpEventLogEntryType.Information, (int)JobEventQualifies.EndSuccess, Guid.NewGuid(), Guid.NewGuid(), Guid.Empty, 3);
            manager.AddLogEntry(day.AddDays(1), DcpEventLogEntryType.Information, (int)JobEventQualifies.EndError, Guid.NewGuid(), Guid.NewGuid(), Guid.Empty, 4);
            Assert.Equal(3, manager.GenerateReport(day.Date, day.Date.AddDays(1)).TotalScan);
            Assert.Equal(4, manager.GenerateReport(day.Date.AddDays(1), day.Date.AddDays(2)).TotalScan);
        }

        [Fact]
        public void DiskWarningIsMailedOnceADay()
        {
            // Notification type 0 with no monitored scanners.
            ScannerUserGroup group = SaveGroup(new Guid[0], Notify(ScheduleType.OnEvent, 0));
            try
            {
                // In this process FreeDiskSpaceWarningLimit (App.config) is above the free space.
                IDCPSServiceInterface service = DCPSServiceInterface.GetServiceInterface();
                service.CheckSystemErrors();
                service.CheckSystemErrors();

                // Two checks in a row, a 2-second wait for up to two messages and exactly one
                // expected: the second check on the same day sends nothing.
                Assert.Single(smtp.To(Address(group), 2, 2));
            }
            finally
            {
                groups.RemoveGroupSettings(group.Id);
            }
        }

        [Fact]
        public void ExampleHostIsRefused()
        {
            EmailSetting current = smtp.Service.GetEmailSettings();
            // Only the host changes, the port stays the local server's; the send is expected to
            // fail with the "Cannot connect to SMTP server." fault, and the settings are restored
            // in finally.
            smtp.Service.SetEmailSettings(new EmailSetting("smtp.example.com", "", "", false, smtp.Port, "mail@example.com"));
            try
            {
                string to = Guid.NewGuid().ToString("N") + "@localhost";
                Assert.Equal("Cannot connect to SMTP server.", Assert.Throws<FaultException>(() => smtp.Service.SendEmail(new[] { to }, "x", "y")).Message);
            }
            finally
            {
                smtp.Service.SetEmailSettings(current);
            }
        }
    }
}
