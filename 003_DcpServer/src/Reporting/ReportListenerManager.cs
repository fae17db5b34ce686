/*
 * Delivers text reports to scanner user groups by email and, when tracing is on, also saves each
 * report as a UTF-8 file under a per-group data folder. SendImmediatelyReport picks the groups
 * that monitor the scanner and subscribe to the notification type, then calls Send for each one.
 * Send writes the optional trace file first and then mails the report, whose first line becomes
 * the subject and whose remaining lines become the body.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using Mivolix.DCPS.Mail;

namespace DcpServer.Reporting
{
    /// <summary>
    /// Usage reporting implementation on DCPS.
    /// </summary>
    class ReportListenerManager: IReportListenerManager
    {
        /// <summary>
        /// Source of groups, looked up by index when choosing recipients and by Id when mailing.
        /// </summary>
        private UserGroupManagerImpl scannerUserGroupManager;

        /// <summary>
        /// Initializes a new instance of the ReportListenerManager class.
        /// </summary>
        public ReportListenerManager(UserGroupManagerImpl groups)
        {
            this.scannerUserGroupManager = groups;
        }

        /// <summary>
        /// Interface for scanner nofitication. 
        /// </summary>
        /// <param name="scannerId">Scanner Id</param>
        /// <param name="notificationType">Notification type</param>
        /// <param name="reportData">Report data</param>
        internal void SendImmediatelyReport(Guid scannerId, NotificationTypes notificationType, string reportData)
        {
            // Each group is tested on its own; any exception, including a failed match, only skips
            // that group.
            int count = scannerUserGroupManager.Count;
            for (int index = 0; index < count; index++)
            {
                ScannerUserGroup group = scannerUserGroupManager.GetGroup(index);
                
                try
                {
                    // First throws when nothing matches, and the empty catch turns that into
                    // skipping the group. A scanner-specific type needs the scanner in
                    // MonitoredScanner, and every type needs some notification whose
                    // NotificationTypes array holds its integer value. System errors skip the
                    // scanner test and go to every subscribed group.
                    if (notificationType != NotificationTypes.IMD_System_Error)
                    {
                        // Error related with particular scanner. ignore if it is not for this group.
                        group.MonitoredScanner.First(p => p == scannerId);
                    }

                    // When immediatly notification is happen, It send log even if not need to report.
                    group.Notifications.First(p => (Array.IndexOf(p.NotificationTypes, (int)notificationType) >= 0));

                    Send(group.Id, reportData, ReportType.ImmediatelyReport);
                }
                catch { }
            }
        }

        /// <summary>
        /// Send report data.
        /// </summary>
        /// <param name="groupId">Group Id</param>
        /// <param name="reportData">Report data</param>
        public void Send(Guid groupId, string reportData, ReportType reportType)
        {
            // Failures while writing the trace file or sending mail are logged and not rethrown,
            // so callers never see them.
            try
            {
                if (DCPSLogger.IsTranceEnabled)
                {
                    CreateTraceReport(groupId, reportData);
                }

                SendEmail(groupId, reportData);
            }
            catch (Exception ex)
            {
                DCPSLogger.WriteLine(ex.ToString());
            }
        }

        private static void CreateTraceReport(Guid groupId, string reportData)
        {
            string folderName = Path.Combine(GroupDataStoreManager.GetDataFolder(), groupId.ToString());
            if (!Directory.Exists(folderName))
            {
                Directory.CreateDirectory(folderName);
            }
            // The file is named after the current local time. On a clash, a counter is added
            // before .txt, giving names ending in 0, then 1, and so on, and the time is read again
            // on each try.
            string fileName = Path.Combine(folderName, DateTime.Now.ToString("yyyy-MM-ddTHH_mm_ss") + ".txt");
            int count = 0;
            while (File.Exists(fileName))
            {
                fileName = Path.Combine(folderName, DateTime.Now.ToString("yyyy-MM-ddTHH_mm_ss") + count.ToString() + ".txt");
                count++;
            }
            using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.UTF8))
            {
                sw.Write(reportData);
            }
        }

        private void SendEmail(Guid groupId, string reportData)
        {
            MailActionSrvImpl action = new MailActionSrvImpl();
            using (StringReader reader = new StringReader(reportData))
            {
                // ReadLine returns null for an empty report, which leaves the subject null and the
                // body empty.
                action.Subject = reader.ReadLine();
                action.Body = reader.ReadToEnd();

                ScannerUserGroup group = this.scannerUserGroupManager.GetGroup(groupId);
                if (group != null)
                {
                    // Addresses are split on semicolons, trimmed, and empty entries skipped, so a
                    // list with a trailing semicolon or blank entries still yields only the real
                    // recipients.
                    string[] mails = group.EmailAddress.Split(';');
                    foreach (string mail in mails)
                    {
                        ContactInfo info = new ContactInfo();
                        info.MailAddress = mail.Trim();

                        if (!String.IsNullOrEmpty(info.MailAddress))
                        {
                            action.AddRecipient(info);
                        }
                    }

                    action.DoAction();
                }
                else
                {
                    Debug.WriteLine("Cannot find correct group.");
                }
            }
        }
    }
}
