/*
 * Windows service that hosts four WCF services and runs the report scheduler. OnStart empties the
 * temp folder, opens the scanner, job, document-capture and user-group hosts, builds and starts
 * the scheduler, checks for system errors once and loads destination types on a pool thread. Each
 * host's Faulted handler closes the host, clears its field and calls the matching Start method,
 * whose null check lets it open a fresh host. The scheduler is rebuilt from the current groups on
 * every UserGroupChanged event, with one ReportTask per daily, weekly or monthly notification.
 * Each task's start date comes from ReportScheduler and is saved again after every report. OnStop
 * closes the hosts and then stops the scheduler.
 */
using System.ServiceModel;
using DcpServer;

namespace DCPServerService
{
    using System;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.IO;
    using System.ServiceProcess;
    using System.Threading;
    using global::DCPServerService.Reporting;

    public class DCPServerService : ServiceBase
    {
        public interface ILogListener
        {
            void Send(string message);
        }
        public enum ReportType
        {
            Periodic, Event
        }
        public interface IDcpServerEventSource
        {
            string Message { get; }
        }

        IContainer components;
        /// <summary>
        /// Each host field is null when its host is not running, which is the condition the Start
        /// methods test before they open a new host.
        /// </summary>
        ServiceHost scannerService;
        ServiceHost jobService;
        ServiceHost dcpsService;
        ServiceHost userService;

        /// <summary>
        /// Replaced by a new instance, not restarted, whenever the groups change.
        /// </summary>
        DcpsEventScheduler reportScheduler;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "Document Capture Pro Scan Service";
        }

        public DCPServerService()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Steps run in order, and the first exception skips all later steps. It is logged and
        /// rethrown, so the service does not count as started.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            try
            {
                // Runs before any host is opened, so nothing the hosts write to the temp folder is
                // removed.
                DeleteServiceTempFiles();
                StartScannerService();
                StartJobService();
                StartDCPSService();
                StartUserManagerService();

                // Built after the hosts are open, and reads the current group list from
                // UserGroupService.
                StartTaskScheduler();
                
                DCPSLogger.WriteLine("System started.");
                // One immediate check. After that the scheduler thread repeats it every 600
                // passes.
                CheckSystemErrors();

                try
                {
                    // Queued to the thread pool so that OnStart does not wait for the call. The
                    // state argument is not used.
                    System.Threading.ThreadPool.QueueUserWorkItem(DestinationCacheMethod, string.Empty);
                }
                catch
                {

                }

            }
            catch (System.ServiceProcess.TimeoutException te)
            {
                DCPSLogger.WriteLine("System faulted:" + te.ToString());
                throw;
            }
            catch (CommunicationException ce)
            {
                DCPSLogger.WriteLine("System faulted:" + ce.ToString());
                throw;
            }
            catch (Exception e)
            {
                DCPSLogger.WriteLine("System faulted:" + e.ToString());
                throw;
            }
        }
        /// <summary>
        /// Skipped when no service interface is available, and any exception is swallowed.
        /// </summary>
        void CheckSystemErrors()
        {
            try
            {
                IDCPSServiceInterface serviceInterface = DcpServer.DCPSServiceInterface.GetServiceInterface();
                if (serviceInterface != null)
                {
                    serviceInterface.CheckSystemErrors();
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reading DcpsTempDir creates the folder if it is missing, and the recursive delete
        /// followed by create leaves it empty. If the delete fails, for example on a locked file,
        /// the create is skipped and the folder stays as it was.
        /// </summary>
        void DeleteServiceTempFiles()
        {
            try
            {
                string tempDir = SpecialPath.DcpsTempDir;
                Directory.Delete(tempDir, true);
                Directory.CreateDirectory(tempDir);
             }
            catch
            {

            }
        }
        /// <summary>
        /// The returned destination types are discarded, and any exception, including one from a
        /// null service interface, is swallowed.
        /// </summary>
        static void DestinationCacheMethod(object state)
        {
            try
            {
                System.Diagnostics.Stopwatch w = new Stopwatch();
                w.Start();
                DCPSServiceInterface.GetServiceInterface().GetJobManager().GetDestinationTypes();
                w.Stop();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds with Guid.Empty, so no group's dates are reinitialized or saved at startup. Every
        /// task resumes from its stored date.
        /// </summary>
        void StartTaskScheduler()
        {
            try
            {
                DCPSLogger.WriteLine("Scheduler is started.");
                // Subscribed before the first build, so group changes from now on rebuild the
                // scheduler.
                UserGroupService.Instance.UserGroupChanged += new EventHandler(Schedular_UserGroupChanged);
                if (reportScheduler == null)
                {
                    CreateReportSchedular(Guid.Empty);
                }
                reportScheduler.Start();

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops the current scheduler, which can take up to about 30 seconds, then builds a new
        /// one from the current groups; if that fails, the stopped one starts again. A Guid sender
        /// marks the changed group, and that group alone gets fresh start dates. Any other sender
        /// gives Guid.Empty, so every group keeps its saved dates.
        /// </summary>
        void Schedular_UserGroupChanged(object sender, EventArgs e)
        {
            try
            {
                DcpsEventScheduler oldScheduler = reportScheduler;
                if (reportScheduler != null)
                {
                    reportScheduler.Stop();
                    reportScheduler = null;
                }
                DCPSLogger.WriteLine("Scheduler is restarted.");
                Guid changedGroupId = Guid.Empty;
                if (sender is Guid)
                {
                    changedGroupId = (Guid)sender;
                }
                try
                {
                    CreateReportSchedular(changedGroupId);
                }
                catch
                {
                    reportScheduler = oldScheduler;
                }
                reportScheduler.Start();

            }
            catch
            {

            }
        }

        /// <summary>
        /// Walks the groups by index and makes one task for each notification whose schedule type
        /// is Daily, Weekly or Monthly; all other types get no task. The scheduler is created here but
        /// not started.
        /// </summary>
        private void CreateReportSchedular(Guid changedGroupId)
        {
            int nGroupCount = UserGroupService.GetGroupCount();
            reportScheduler = new DcpsEventScheduler();
            for (int i = 0; i < nGroupCount; i++)
            {
                ScannerUserGroup item = UserGroupService.GetGroup(i);
                foreach (NotificationInfo nInfo in item.Notifications)
                {
                    if (nInfo.Schedule.NotificationScheduleType == ScheduleType.Daily ||
                        nInfo.Schedule.NotificationScheduleType == ScheduleType.Weekly ||
                        nInfo.Schedule.NotificationScheduleType == ScheduleType.Monthly 
                        )
                    {
                        // A fresh ScheduleInfo that carries only the type, weekday, day and hour
                        // from the notification's schedule.
                        var si = new ScheduleInfo();
                        si.NotificationScheduleType = nInfo.Schedule.NotificationScheduleType;
                        si.DayOfWeek = nInfo.Schedule.DayOfWeek;
                        si.Day = nInfo.Schedule.Day;
                        si.Hour = nInfo.Schedule.Hour;

                        DateTime lastScheduledDate = ReportScheduler.ReadLastScheduledDate(item.Id, si, changedGroupId == item.Id);
                        var task = new ReportTask(item.Id, lastScheduledDate, si, item.MonitoredScanner, nInfo.NotificationTypes);
                        // Without this save, the reinitialized start date for the changed group
                        // would exist only in memory until its first report.
                        if (changedGroupId == item.Id) //그룹 정보 변경 시에만 보관한 시간을 바꾼다.
                            ReportScheduler.SaveLastScheduledDate(task);

                        // Every generated report saves that task's last scheduled date.
                        task.ReportGenerated += new EventHandler(task_ReportGenerated);
                        AddReportListener(item, task);
                        reportScheduler.AddReporter(task);
                        DCPSLogger.WriteLine("Report task is added: Group is " + item.Id.ToString() + ": For " + si.NotificationScheduleType.ToString() + "Reporting");
                    }
                }
            }
        }

        /// <summary>
        /// Handles only ReportTask senders and saves that task's LastScheduledDateUtc into its
        /// group's file.
        /// </summary>
        void task_ReportGenerated(object sender, EventArgs e)
        {
            if (sender is ReportTask)
            {
                ReportTask task = (ReportTask)sender;
                ReportScheduler.SaveLastScheduledDate(task);
            }
        }
        /// <summary>
        /// Builds the same per-group folder path as ReportScheduler.GetReportPath. Any failure,
        /// including a missing service interface, leaves the task without a logger, and the caller
        /// still schedules it.
        /// </summary>
        static void AddReportListener(ScannerUserGroup group, ReportTask task)
        {
            try
            {
                string strDcpsTempDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                strDcpsTempDir = System.IO.Path.Combine(strDcpsTempDir, @"Mivolix\DCPS\Groups");
                strDcpsTempDir = System.IO.Path.Combine(strDcpsTempDir, group.Id.ToString());

                ReportLogger reportLogger = new ReportLogger(strDcpsTempDir, DCPSServiceInterface.GetServiceInterface().GetReportListenerManager(), group.Id);
                task.AddLogListener(reportLogger);

            }
            catch
            {

            }
        }
        /// <summary>
        /// The field is cleared even when no scheduler exists.
        /// </summary>
        void StopTaskScheduler()
        {
            try
            {
                if (reportScheduler != null)
                {
                    reportScheduler.Stop();
                }
                reportScheduler = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// The Faulted handler is attached only after a successful Open.
        /// </summary>
        void StartJobService()
        {
            if (jobService == null)
            {
                jobService = new ServiceHost(typeof(JobManagerService));
                jobService.Open();

                jobService.Faulted+=new EventHandler(jobService_Faulted);
                DCPSLogger.WriteLine("Job service is started");
            }
        }
        void StartScannerService()
        {
            if (scannerService == null)
            {
                scannerService = new ServiceHost(typeof(ScannerManagerService));
                scannerService.Open();
                scannerService.Faulted += new EventHandler(scannerService_Faulted);
                DCPSLogger.WriteLine("Scanner service is started");
            }
        }

        void StartDCPSService()
        {
            if (dcpsService == null)
            {
                dcpsService = new ServiceHost(typeof(DocumentCaptureService));
                dcpsService.Open();
                dcpsService.Faulted += new EventHandler(dcpsService_Faulted);
                DCPSLogger.WriteLine("DCPS service is started");
            }
        }

        void StartUserManagerService()
        {
            if (userService == null)
            {
                userService = new ServiceHost(typeof(UserGroupManagerService));
                userService.Open();
                userService.Faulted += new EventHandler(userService_Faulted);
                DCPSLogger.WriteLine("DCPS user service is started");
            }
        }
        /// <summary>
        /// Close on a faulted host can throw, so it is wrapped. Clearing the field then lets
        /// StartUserManagerService open a new host.
        /// </summary>
        void userService_Faulted(object sender, EventArgs e)
        {
            try
            {
                userService.Close();
            }
            catch
            {

            }
            userService = null;
            StartUserManagerService();
        }

        /// <summary>
        /// Same close, clear and reopen sequence for the scanner host.
        /// </summary>
        void scannerService_Faulted(object sender, EventArgs e)
        {

            try
            {
                scannerService.Close();
            }
            catch
            {

            }
            scannerService = null;
            StartScannerService();
        }
        /// <summary>
        /// Same close, clear and reopen sequence for the document-capture host.
        /// </summary>
        void dcpsService_Faulted(object sender, EventArgs e)
        {
            try
            {
                dcpsService.Close();
            }
            catch
            {

            }
            dcpsService = null;
            StartDCPSService();
        }
        /// <summary>
        /// Same close, clear and reopen sequence for the job host.
        /// </summary>
        void jobService_Faulted(object sender, EventArgs e)
        {
            try
            {
                jobService.Close();
            }
            catch
            {

            }
            jobService = null;
            StartJobService();
        }
        /// <summary>
        /// Hosts are closed in order and the scheduler is stopped last. An exception from any Close
        /// skips the remaining steps, including the scheduler stop and the log line.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                StopScannerService();
                StopJobService();
                StopDCPSService();
                StopUserService();
                StopTaskScheduler();
                DCPSLogger.WriteLine("System is stopped.");
            }
            catch (System.ServiceProcess.TimeoutException)
            {
            }
            catch (CommunicationException)
            {
            }
            catch
            { 
            }

        }
        /// <summary>
        /// Clearing the field after Close lets a later StartUserManagerService open a new host.
        /// </summary>
        void StopUserService()
        {
            if (userService != null)
            {
                userService.Close();
                userService = null;

            }
        }
        void StopDCPSService()
        {
            if (dcpsService != null)
            {
                dcpsService.Close();
                dcpsService = null;

            }
        }
        void StopJobService()
        {
            if (jobService != null)
            {
                jobService.Close();
                jobService = null;

            }
        }
        void StopScannerService()
        {
            if (scannerService != null)
            {
                scannerService.Close();
                scannerService = null;

            }
        }

        /// <summary>
        /// Sends each message to the report listener manager, tagged with the group's Id and with
        /// the Reporting namespace's ReportType.PeriodicallyReport, not this class's nested enum. A null
        /// listener or any failure, including null data, drops the message.
        /// </summary>
        class ReportLogger : IReportLogListener
        {
            DcpServer.Reporting.IReportListenerManager reportListener;
            Guid groupId;
            public ReportLogger(string outPath, DcpServer.Reporting.IReportListenerManager listener, Guid groupId)
            {
                this.reportListener = listener;
                this.groupId = groupId;
            }

            public void Send(object data)
            {
                try
                {
                    if (reportListener != null)
                    {
                        reportListener.Send(this.groupId, data.ToString(), DcpServer.Reporting.ReportType.PeriodicallyReport);
                    }
                }
                catch
                {
                }
            }
        }
    }
}
