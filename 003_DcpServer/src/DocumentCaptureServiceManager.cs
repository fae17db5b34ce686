/*
 * Central singleton of the scanning service that other parts of the process reach through
 * Instance. Remote clients reach it over an IPC remoting channel, and PublishJob admits a job only
 * while the count of unfinished scans is below a limit, records it in a shared job table, and
 * hands it to a per-scanner job manager. Every job event then goes through WriteLogEntry, which
 * appends to the scanner log, sends reports and consumable warnings, removes finished jobs from
 * the table and updates scanner counters. The same object persists SMTP settings as XML, zips the
 * data folder for backup, restores it from such a zip and reinitializes itself, and warns when
 * disk space runs low.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Text;
using System.Xml.Serialization;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceModel;
using Mivolix.IO;
using Mivolix.DCPS.Mail;
using System.Collections.Concurrent;

using DcpServer.Reporting;
using DcpServer.Properties;
namespace DcpServer {
    /// <summary>
    /// サービス単位の管理
    /// このクラスを中心にPCから各種の情報にアクセスする
    /// </summary>
    class DocumentCaptureServiceManager : IJobServiceControlller {
        /// <summary>
        /// Minimum rise in a scanner's consumable count, since the last warning sent for that
        /// scanner, before another consumable warning goes out.
        /// </summary>
        private const int WarningLimit = 500;
        /// <summary>
        /// The static initializer runs the private constructor, so the whole of InitializeService,
        /// IPC registration included, runs on the first use of this type.
        /// </summary>
        private static DocumentCaptureServiceManager instance = new DocumentCaptureServiceManager();
        //
		AdministratorInfo administratorInfo = new AdministratorInfo();
		/// <summary>
		/// Gets or sets the email settings.
		/// This was moved because its more appropriate to save mail setting on a file rather than registry.
		/// </summary>
		/// <value>
		/// The email settings.
		/// </value>
		public EmailSetting EmailSettings {
			// Reads only the cached copy loaded at startup or by the last set; the file is not
			// read again here.
			get { return emailSetting; }
			set 
			{
				// The field is assigned before the save, so if SaveEmailSettings throws, the
				// in-memory value has already changed while the file keeps the old one.
				emailSetting = value;
				SaveEmailSettings(emailSetting);
			}
		}
		EmailSetting emailSetting;
		/// <summary>
		/// Holds the server channel opened by CreateIpcChannel.
		/// </summary>
		System.Runtime.Remoting.Channels.Ipc.IpcServerChannel ipcChannel;
		/// <summary>
		/// One job manager per scanner id, created on first request by GetJobManager and replaced
		/// by an empty dictionary each time InitializeService runs.
		/// </summary>
		Dictionary< Guid, JobManagerImpl > jobManagers = new Dictionary< Guid, JobManagerImpl >();
        /// <summary>
        /// Jobs admitted by PublishJob that have not yet had a later log entry with their ticket
        /// id. This list is locked on itself, and its entries with ScanEnd false are what the
        /// admission limit counts.
        /// </summary>
        private List<PublishedJob> jobTable = new List<PublishedJob>();
        /// <summary>
        /// Makes the capacity check and the insert in PublishJob one step, so two concurrent
        /// requests cannot both pass when only one slot is free.
        /// </summary>
        private readonly object publishLock = new object();
		JobReportImpl reporter = null;

        /// <summary>
        /// Gets or sets the administrator info.
        /// </summary>
        /// <value>The administrator info.</value>
        public AdministratorInfo AdministratorInfo { get; set; }

        /// <summary>
        /// Gets the Scanner Manager.
        /// </summary>
        /// <value>The scanner manager.</value>
        public ScannerManagerImpl ScannerManager { get; protected set; }

        /// <summary>
        /// Gets the user group manager.
        /// </summary>
        /// <value>The user group manager.</value>
        public UserGroupManagerImpl UserGroupManager { get; protected set; }
        

        public static DocumentCaptureServiceManager Instance
        {
        	get { return DocumentCaptureServiceManager.instance; }
        }
        public DestinationManagerService DestinationManagerService { get; protected set; }

        public ReportListenerManager ReportListenerManager { get; protected set; }

        /// <summary>
        /// Per scanner, the ConsumableCount1 value at which the last consumable warning was sent.
        /// It is locked on itself while it is read and updated.
        /// </summary>
        private Dictionary<Guid, int> scannerAssemblyKitInfo = new Dictionary<Guid, int>();

        /// <summary>
        /// Define number of scanning process (ADF-100nnn) that can be accepted by system at once..
        /// </summary>
        public int MaxAllowedScanningProcess { get; protected set; }

        /// <summary>
        /// MinValue means no low-disk warning has been sent since the process started; otherwise it
        /// holds the time of the last one, used for the 24-hour suppression.
        /// </summary>
        DateTime dateLastFreeSpaceWarning = DateTime.MinValue;
        public DateTime TimeStarted { get; private set; }

        /// <summary>
        /// Raised at the start of a restore, before any file is touched, so that subscribers can
        /// stop their work first.
        /// </summary>
        public event EventHandler ServiceStopRequested;
        


        private DocumentCaptureServiceManager() {
            // Runs the whole setup. ResetData and a restore call the same method again later to
            // reload state.
            InitializeService();
        }

        /// <summary>
        /// Initializes the service.
        /// </summary>
        void InitializeService() {
            // Defaults are set first so AdministratorInfo is never null, even if a later step
            // throws.
            AdministratorInfo = CreateDefaultAdminSettings();
            ScannerManager = new ScannerManagerImpl();
            UserGroupManager = new UserGroupManagerImpl();
            // Replaces the dictionary, so job managers created before a reset are no longer
            // reachable through GetJobManager. The job table and consumable history are kept.
            jobManagers = new Dictionary<Guid, JobManagerImpl>();
            
            
            // Mail settings load before the reporting objects are built.
            InitializeMailSettings();

            InitializeAdministratorSettings();
            this.DestinationManagerService = new DestinationManagerService();
            // The reporter gets a reference back to this manager, so this must come after the
            // settings it may read.
            this.reporter = new JobReportImpl(this);
             ReportListenerManager = new ReportListenerManager(this.UserGroupManager);

            // Registration errors are only written to debug output, so startup goes on without a
            // working channel.
            CreateIpcChannel();

            // Default admission limit, used when the configuration key is missing or not a number.
            MaxAllowedScanningProcess = 10;
            
            //create root group if this does not exists.
            UserGroupService.Instance.FireChange(Guid.Empty);
            try {
                 // A missing key gives Parse a null and a bad value fails to parse; both are
                 // swallowed by the empty catch, leaving 10. With "4" in the configuration,
                 // PublishJob starts refusing once 4 unfinished scans are in the table.
                 MaxAllowedScanningProcess= Int32.Parse(ConfigurationManager.AppSettings["MaxAllowedScanningProcess"]);

                Debug.WriteLine("MaxAllowedScanningProcess " + MaxAllowedScanningProcess.ToString());
            } catch { }

             // Set last, so it marks the end of initialization; it is refreshed on each reset or
             // restore.
             TimeStarted = DateTime.Now;
        }

		void CreateIpcChannel() {
			
			try {
				// Clients connect to this named IPC port to reach the service.
				ipcChannel = new IpcServerChannel("JobConnnectorPort");

				ChannelServices.RegisterChannel(ipcChannel,false);
			
				// SingleCall makes remoting build a new JobConnector for each incoming call, so
				// JobConnector holds no state between calls and shared state lives in this
				// singleton.
				RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobConnector),
                                                          typeof(JobConnector).Name,
                                                          WellKnownObjectMode.SingleCall);
			}
			catch (Exception wt) {
				Debug.WriteLine(wt);
			}
		}

		/// <summary>
		/// Any exception while reading falls back to the defaults, so a broken store does not stop
		/// startup.
		/// </summary>
		private void InitializeAdministratorSettings()
		{
			try
			{
				AdministratorInfo = ReadAdministratorSettings();
			}
			catch {
				AdministratorInfo = CreateDefaultAdminSettings();
			}
			
		}

		
		private AdministratorInfo ReadAdministratorSettings()
		{
            GroupDataStoreManager dstore = new GroupDataStoreManager();
     
            return CreateDefaultAdminSettings();
		}

		/// <summary>
		/// If the file is missing or cannot be deserialized, built-in defaults are used and nothing
		/// is written back until EmailSettings is set.
		/// </summary>
		private void InitializeMailSettings()
		{
			try
			{
				emailSetting = ReadEmailSettings();
			}
			catch {
				emailSetting = CreateEmailSettings();
			}
		}

        /// <summary>
        /// Reads the email settings.
        /// </summary>
        /// <returns></returns>
		private EmailSetting ReadEmailSettings()
		{
            // Opening with FileMode.Open throws when email.xml does not exist yet, which
            // InitializeMailSettings turns into the defaults.
            ServiceDataManager dm = new ServiceDataManager();
            using (Stream rdStream = dm.GetReadableStream("email.xml"))
            {
                MailAccountSetting mailRetVal = new MailAccountSetting();
                XmlSerializer slizer = new XmlSerializer(typeof(MailAccountSetting));
                // The file holds the mail library's account type, and its fields are copied one by
                // one into the EmailSetting form used by the rest of the server.
                MailAccountSetting retVal = (MailAccountSetting)slizer.Deserialize(rdStream);
                EmailSetting emSettings = new EmailSetting();
                emSettings.SmtpPassword = retVal.AuthentificationPassword;
                emSettings.SmtpPort = retVal.SmtpPort;
                emSettings.SMTPServerAddress = retVal.SmtpServer;
                emSettings.SmtpUserName = retVal.AuthentificationUserName;
                emSettings.UseSsl = retVal.EnableSsl;
                emSettings.SmtpSenderAddress = retVal.FromAddress;

                return emSettings;
            }

		}


		/// <summary>
		/// Saves the email settings.
		/// </summary>
		/// <param name="emailSetting">The email setting.</param>
		private void SaveEmailSettings(EmailSetting emailSetting)
		{
            // Debug output sees the exception, and it is rethrown so the caller of the
            // EmailSettings setter knows the file was not written.
            try
            {
			    ServiceDataManager dm = new ServiceDataManager();
			    // FileMode.Create truncates an existing email.xml, so each save replaces the whole
			    // file.
			    using (Stream rdStream = dm.GetWritableStream("email.xml"))
			    {
				    XmlSerializer slizer = new XmlSerializer(typeof(MailAccountSetting));
				    MailAccountSetting retVal = new MailAccountSetting();
				    retVal.AuthentificationPassword = emailSetting.SmtpPassword;
				    retVal.SmtpPort = emailSetting.SmtpPort;
				    retVal.SmtpServer = emailSetting.SMTPServerAddress;
				    retVal.AuthentificationUserName = emailSetting.SmtpUserName;
				    retVal.EnableSsl = emailSetting.UseSsl;
				    retVal.FromAddress = emailSetting.SmtpSenderAddress;
				    slizer.Serialize(rdStream, retVal);
			    }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex);
                throw;
            }
		}

		private EmailSetting CreateEmailSettings()
		{
			// Placeholder server, empty credentials, no SSL and port 25, used only when no saved
			// settings can be read.
			EmailSetting setting = new EmailSetting(@"smtp.example.com","","",false,25,@"mail@example.com");
			return setting;
		}

		/// <summary>
		/// Creates the default admin settings.
		/// </summary>
		/// <returns></returns>
		private AdministratorInfo CreateDefaultAdminSettings()
		{
			AdministratorInfo info = new AdministratorInfo();
			// Empty strings rather than null, so callers can use these fields without null checks.
			info.EmailAddress = string.Empty;
			info.RemoteLoginIpAddresses = string.Empty;

			return info;
			
		}

		/// <summary>
		/// Returns the cached manager for a known scanner or creates one under the dictionary lock.
		/// If the scanner is unknown, or the lookup throws, the exception is swallowed and the
		/// caller gets a FaultException instead.
		/// </summary>
		internal JobManagerImpl GetJobManager(Guid scannerId) 
		{
			try 
			{	                    
                   // Scanner existence is checked before the lock, so one slow lookup does not
                   // block other scanners' requests on the dictionary.
                   ScannerInfo s = DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(scannerId);
				    lock (jobManagers)
				    {
					    if (s != null)
					    {
						    if (jobManagers.ContainsKey(scannerId))
							    return jobManagers[scannerId];
						    else
							    jobManagers[scannerId] = new JobManagerImpl(scannerId);
						    return jobManagers[scannerId];
					    }
				    }
			
			}
			catch{}
			// Reached whenever no manager was returned, for a null scanner lookup or a failed one,
			// so callers see a single fault with the same message either way.
			throw new FaultException(new FaultReason("Can't find specified scanner"));
			

		}


        /// <summary>
        /// Maintain list of all jobs. If this program restart after crash these
        /// jobs may fail to respond.
        /// </summary>
        /// <param name="jobRecord"></param>
		private void AddJobEntry(PublishedJob  jobRecord) {
			// Errors are swallowed, so a failed log write can leave the job out of the table;
			// PublishJob still runs the job.
			try 
			{
				DCPSEventLogEntry entry = 
					new DCPSEventLogEntry(DcpEventLogEntryType.Information,
										  "Scanner",
										  (int)JobEventQualifies.StartSuccess,
										  jobRecord.DeviceUri,
										  jobRecord.ScannerId,
										  jobRecord.JobId,
										  jobRecord.TicketId, 
										  string.Empty);
				// The start entry is written before the job is added to the table, so PopJobRecord
				// does not find and remove it while the start report is built. Swapping these two
				// lines would drop the job from the table at once.
				WriteLogEntry(entry,false);
				lock (jobTable) {
					// From here the job counts toward the admission limit until OnScanEnd marks it
					// or a later entry with its ticket removes it.
					jobTable.Add(jobRecord);
				}
			}
			catch {
            }
		}

        /// <summary>
        /// Update scanner usage information
        /// </summary>
        /// <param name="entry"></param>
        private void UpdateScannerStatus(DCPSEventLogEntry entry) { 

            // An entry with neither counter set carries no usage data and is skipped. If only one
            // is set, the update goes ahead.
            if ((string.IsNullOrEmpty(entry.GetProperty("ADFScanCount"))) &&
                (string.IsNullOrEmpty(entry.GetProperty("FlatbedScanCount"))))
            {
                Debug.WriteLine("Null status record");
                return; 
            }
            ScannerStatus status = new ScannerStatus();
            // Shared by every TryParse below. A property that fails to parse leaves its field as
            // new ScannerStatus set it, because the assignment runs only on success.
            int val = 0;
			if (int.TryParse(entry.GetProperty("ADFScanCount"), out val))
			{
                status.ADFScanCount = val;
			}
			
            if (int.TryParse(entry.GetProperty("ConsumableCount1"), out val))
            {
                 status.ConsumableCount1 = val;
            }

            if (int.TryParse(entry.GetProperty("ConsumableLimit1"), out val))
            {
                status.ConsumableLimit1 = val;
            }

            if (int.TryParse(entry.GetProperty("FlatbedScanCount"), out val))
            {
                status.FlatbedScanCount = val;
            }

            // Runs for every log entry that has counters, not only job events.
            ScannerManager.UpdateStatusRecord(entry.ScannerId, status);
        }

        /// <summary>
        /// Write one entry to both log file and Event viewer. 
        /// This is called this way because job and ticket is available not all the time.
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="addEntryToWindowsLog"></param>
        internal void WriteLogEntry( DCPSEventLogEntry entry, bool addEntryToWindowsLog) {
            try
            {
                // Reports need the job's ticket. Other entries skip reporting but still update
                // scanner status below.
                if ((entry.Source == "Scanner") &&
                    (entry.TicketId != Guid.Empty)) //necessary info is present
                {
                    try 
				    {
					    // Each stage has its own try, so a failed file write does not stop the
					    // report and the warning.
					    WriteJobLogEntry(entry);
				    }
				    catch{}

				    try 
				    {			
					    DcpServer.Reporting.NotificationTypes notificationType = GetNotificationType(entry);

					    // PopJobRecord removes the job from the table while the report is built,
					    // so a start-error or end entry frees the job's admission slot whether or
					    // not the report is sent.
					    string report = reporter.GenerateReport(entry,PopJobRecord(entry.TicketId));

					    if (!string.IsNullOrEmpty(report))
					    {
						    // An empty report means there is nothing to send for this event.
						    ReportListenerManager.SendImmediatelyReport(entry.ScannerId, notificationType, report);
					    }

                        bool sendConsumableWarning;
                        // The check and the update must happen under one lock, or two entries for
                        // the same scanner could both see the old count and send two warnings.
                        lock (scannerAssemblyKitInfo)
                        {
                            sendConsumableWarning = ShouldSendScannerConsumableWarning(entry);
                            if (sendConsumableWarning)
                            {
                                int cVal = 0;
                                // This always parses when a warning is due, because
                                // ShouldSendScannerConsumableWarning returns true only after
                                // parsing the same property.
                                if (int.TryParse(entry.GetProperty("ConsumableCount1"), out cVal))
                                {
                                    scannerAssemblyKitInfo[entry.ScannerId] = cVal;
                                }
                            }
                        }
                        if (sendConsumableWarning)
                        {
                            string assemblySetReport = reporter.GenerateConsumableWarning(entry);

	                        // Sent outside the lock, so slow delivery does not hold other
	                        // scanners' entries.
	                        ReportListenerManager.SendImmediatelyReport(entry.ScannerId, DcpServer.Reporting.NotificationTypes.IMD_Consumable_Warning, assemblySetReport);
                        }
				    }
				    catch{}
                }
                // Reached even when the reporting stages throw, because their errors are caught
                // inside.
                UpdateScannerStatus(entry);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Checks to see if consumable condition is true.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        private bool ShouldSendScannerConsumableWarning(DCPSEventLogEntry entry)
        {
            // Both counters must parse, or the result is false. With a limit of 1000 and no
            // history, a count of 1200 returns true and 1200 is stored. A later 1600 gives 1600 -
            // 1200 = 400 < 500, so false. 1700 gives 500 and true again.
            int warningThreshold = 0;
            int cVal = 0;
            
            if (int.TryParse(entry.GetProperty("ConsumableCount1"), out cVal) && 
                int.TryParse(entry.GetProperty("ConsumableLimit1"), out warningThreshold))
            {
                if (cVal >= warningThreshold) 
                {
                    //check if something has changed
                    if (scannerAssemblyKitInfo.ContainsKey(entry.ScannerId))
                    {
                        // The difference is taken from the count stored at the last warning, not
                        // from the limit, so warnings repeat every WarningLimit units past the
                        // threshold.
                        if (cVal - scannerAssemblyKitInfo[entry.ScannerId] >= WarningLimit)
                        {
                            return true;
                        }
                        return false;
                    }
                    else
                    {
                        //scanner is new
                        return true;
                    }
                }
                // Reached only when the count is still below the limit.
                Debug.WriteLine("Assembly Kit Status: " + cVal.ToString() + " / " + warningThreshold.ToString());

            }
            return false;
        }

        /// <summary>
        /// Translate scanner event into notification type.
        /// </summary>
        /// <param name="entry"></param>
        /// <returns>NotificationTypes value.</returns>
        private static DcpServer.Reporting.NotificationTypes GetNotificationType(DCPSEventLogEntry entry) {
            // Events other than the four start and end qualifiers keep None.
            DcpServer.Reporting.NotificationTypes notificationType = DcpServer.Reporting.NotificationTypes.None;
            if (entry.EventQualifiers == (int)JobEventQualifies.EndError || entry.EventQualifiers == (int)JobEventQualifies.StartError)
            {
                notificationType = DcpServer.Reporting.NotificationTypes.IMD_Job_Error;
            }
            if (entry.EventQualifiers == (int)JobEventQualifies.EndSuccess || entry.EventQualifiers == (int)JobEventQualifies.StartSuccess)
            {
                notificationType = DcpServer.Reporting.NotificationTypes.IMD_Job_Success;
            }
            return notificationType;

        }

        /// <summary>
        /// Static and shared by all callers, so log lines from concurrent jobs are never
        /// interleaved.
        /// </summary>
        private static object logLock = new object();

        private static void WriteJobLogEntry(DCPSEventLogEntry entry) {
            lock (logLock) 
            {
                // The log stream is bracketed by BeginLog and EndLog for the same scanner.
                IScannerLogManager logStreamManager = ScannerDataStoreManager.GetLogStreamManager();
                logStreamManager.BeginLog(entry.ScannerId);
                // UTF8Encoding(false) writes no byte-order mark, so appended lines do not put a
                // mark in the middle of the file. Disposing the writer closes the stream before
                // EndLog.
                using (StreamWriter sWriter = new StreamWriter(logStreamManager.GetLogStream(entry.ScannerId), new UTF8Encoding(false)))
                {
                    // Seeking to the end makes each write an append instead of overwriting the
                    // start of the log.
                    sWriter.BaseStream.Seek(0, SeekOrigin.End);
                    string resStr = CreateLogString(entry);
                    sWriter.WriteLine(resStr);

                }
                logStreamManager.EndLog(entry.ScannerId);
            }
            
        }

        /// <summary>
        /// Builds one tab-separated line: UTC round-trip timestamp, numeric entry type, qualifier,
        /// quoted device URI, then scanner, job and ticket ids as 32 hex digits with no hyphens,
        /// scanned pages, an empty column and the quoted error text.
        /// </summary>
        private static string CreateLogString(DCPSEventLogEntry entry) {
            string retVal = string.Empty;

            // UTC is used, so lines from different time zones or daylight-saving changes sort
            // correctly; the "o" format marks it with a trailing Z.
            DateTime dt = System.DateTime.UtcNow;
                 //T - date part divider
                    //Z - zone offset

            retVal = dt.ToString("o") +   //ticks and offset filled together like 2010-11-15T07:18:00.9487047Z 
                "\t" + ((int)entry.EntryType).ToString() +
                "\t" + entry.EventQualifiers.ToString() +
                "\t\"" + entry.DeviceUri + "\"" +
                "\t" + entry.ScannerId.ToString("N") +
                "\t" + entry.JobId.ToString("N") +
                "\t" + entry.TicketId.ToString("N")
                    ;
            string pages = JobReportImpl.GetScanPages(entry);


            retVal += "\t" + pages;

            // This tab plus the one that opens the error field gives an empty column between pages
            // and error.
            retVal += "\t";

            string errorDescription = entry.GetProperty("Error");
            if (string.IsNullOrEmpty(errorDescription))
            {
                // An absent error still writes an empty quoted field, so every line has the same
                // number of columns.
                retVal += "\t\"\"";
            }
            else
            {
                // Newlines inside the error become a literal backslash-n, so one entry always
                // takes exactly one line of the log.
                errorDescription = errorDescription.Replace(System.Environment.NewLine, "\\n");
                retVal += "\t\"" + errorDescription + "\"";
            }
            

            return retVal;
        }

		 
        /// <summary>
        /// obtain job record by ticket id
        /// </summary>
        /// <param name="ticketId"></param>
        /// <returns></returns>
        private PublishedJob PopJobRecord(Guid ticketId) {

            // Removes only the first match. A null result means the ticket was never recorded or
            // was already removed by an earlier entry.
            lock (jobTable) {
                for (int i = 0; i < jobTable.Count; i++) {
                    if (jobTable[i].TicketId == ticketId) {
                        PublishedJob retVal = jobTable[i];
                        jobTable.RemoveAt(i);
                        return retVal;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Will be called from JobConnector
        /// </summary>
        /// <param name="scannerId"></param>
        /// <param name="jobId"></param>
        /// <param name="deviceUri"></param>
        /// <param name="jobParameter"></param>
        /// <returns>-1 if scanner is too busy, 0 if normal.</returns>
		internal int PublishJob(Guid scannerId, Guid jobId, string deviceUri, string jobParameter) {
			
			// An unknown scanner throws a FaultException here, before any job is recorded or
			// counted.
			JobManagerImpl mgr = GetJobManager(scannerId);
                Guid ticketId = Guid.NewGuid();
				// The ticket id is new for each request and is the key that later log entries,
				// OnScanEnd and PopJobRecord use to find this job.
				PublishedJob jobProperty = new PublishedJob(System.DateTime.Now,deviceUri,scannerId,jobId,ticketId);
                lock (publishLock)
                {
                    int res = GetCurrentScanningProcess();
                    // At the limit the request is refused with -1 and nothing is recorded. With a
                    // limit of 10 and 10 unfinished scans, the eleventh call gets -1 until one
                    // finishes.
                    if (res >= MaxAllowedScanningProcess)
                    {
                        System.Diagnostics.Debug.WriteLine("Server Busy");
                        return -1;
                    }
                    AddJobEntry(jobProperty);
                }

				try {
					// Runs outside publishLock, so a slow start does not block admission of other
					// jobs.
					mgr.ExecuteJob(jobId,ticketId,deviceUri,jobParameter,this);
				}
				catch (Exception e) {

					DCPSEventLogEntry evArgs = 
						new DCPSEventLogEntry(DcpEventLogEntryType.Error,
											  "Scanner",
											  (int)JobEventQualifies.StartError,
											  deviceUri,
											  scannerId,
											  jobId,
											  ticketId, 
											  e.Message);
					// Logging a StartError with this ticket removes the job from the table through
					// WriteLogEntry, so a failed start does not hold an admission slot. The caller
					// still gets 0.
					WriteLogEntry(evArgs,false);
				}
                
			return 0;
		}

        /// <summary>
        /// Returns current scanning process
        /// </summary>
        /// <returns>Number of scanning processes currently in progress</returns>
        public int GetCurrentScanningProcess()
        {
            // Jobs already marked ScanEnd stay in the table until their final entry but are not
            // counted here.
            int scanningProcessCount = 0;
            lock (jobTable)
            {
                foreach (PublishedJob j in jobTable)
                {
                    if (!j.ScanEnd)
                    {
                        scanningProcessCount++;
                    }
                }
            }
            System.Diagnostics.Debug.WriteLine("Current scanning process count is " + scanningProcessCount.ToString());
            return scanningProcessCount;
        }

        /// <summary>
        /// Will be called from USBArbitationSevice
        /// </summary>
        /// <param name="data"></param>
        internal void RestoreSystemFromBackupData(string data) {

            // The delegate is copied to a local first, so a subscriber removed on another thread
            // between the check and the call does not cause a null call.
            EventHandler handler = ServiceStopRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
               
            }

            DefaultTraceListener drl=null;
            string error = null;
            // Empty data skips the file work; the service is still reinitialized below.
            if (string.IsNullOrEmpty(data) == false)
            {
                // The data is the Base64 form of a zip, as produced by CreateBackupData.
                byte[] rbuf = System.Convert.FromBase64String(data);
                string tempFile = Path.GetTempFileName();
                
                try
                {
                    
                        Debug.WriteLine(rbuf.Length);
                        using (FileStream hwrite = new FileStream(tempFile, FileMode.Create))
                        {
                            hwrite.Write(rbuf, 0, rbuf.Length);
                        }

                        ZipReader zread = new ZipReader();
                        // A fixed scratch folder under the temp path, emptied first so files left
                        // by an earlier restore are not merged into this one.
                        string dest = Path.Combine(Path.GetTempPath(), "DcpsTemp");
                        if (Directory.Exists(dest))
                        {
                            ServiceUtility.DeleteDirectory(dest);
                        }

                        Directory.CreateDirectory(dest);
                        zread.Unzip(tempFile, dest);
                        string dirToSystem = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\DCPS");

                        // The live data folder is deleted before the copy, so the restored tree
                        // fully replaces it instead of being merged with it.
                        if (Directory.Exists(dirToSystem))
                        {
                            ServiceUtility.DeleteDirectory(dirToSystem);
                        }
                    // Tracing to a file is paused while the data folder is replaced, and the old
                    // log file name is kept so it can be restored.
                    string origLogFile =StopTracing(ref drl);       //this will close the file
                        // The parent folder must exist for the move or copy into the data folder
                        // to succeed, since the folder itself was just deleted.
                        Directory.CreateDirectory(Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                "Mivolix"));
                    try
                    {
                        CopyDcpsDirectory(dest, dirToSystem);
                    }
                    finally
                    {
                        // In a finally block, so tracing resumes whether or not the copy throws.
                        ResumeTracing(drl,origLogFile);
                    }
                    


                }
                catch (Exception ex)
                {
                    Debug.WriteLine(ex);
                    // Only the message is kept. The method goes on to reinitialize and reports the
                    // failure at the end.
                    error = ex.Message;
                }
                finally
                {
                    try
                    {
                        // The temp zip is removed on success and on failure. Delete errors are
                        // ignored.
                        if (File.Exists(tempFile))
                        {
                            File.Delete(tempFile);
                        }
                    }
                    catch { }
                }
                
            }
            try
            {
				//reset it here immediatelly
                InitializeService();
				
            }
            catch { }
            // A restore that failed is reported once the service runs again.
            if (error != null)
            {
                // Thrown after reinitialization, so the caller learns of the failure while the
                // service runs on whatever data is now on disk.
                throw new FaultException(error);
            }

        }

        private static void CopyDcpsDirectory(string tempFolder, string dirToSystem) {
            bool failed=false;
            try
            {
                // Move is tried first. failed is set to true only after Move returns, so the copy
                // below runs only when Move threw, for example when the temp folder sits on
                // another volume than the target.
                Directory.Move(tempFolder, dirToSystem);
                failed = true;
            }
            catch { }
            // A failed copy is passed on, so the restore reports it.
            if (!failed)
            {
                // Fallback: copy the tree, then try to remove the source. Errors from the removal
                // are ignored.
                ServiceUtility.CopyDirectory(tempFolder, dirToSystem);
                try
                {
                    Directory.Delete(tempFolder);
                }
                catch { }
            }
        }

        /// <summary>
        /// Resume log file if exists else ignore
        /// </summary>
        /// <param name="logFileName"></param>
        private static void ResumeTracing(DefaultTraceListener drl, string logFileName) {

            // A null listener means StopTracing found none, and nothing is changed.
            try
            {
                if (drl != null)                    
                {
                    drl.LogFileName = logFileName;
                }
            }
            catch { }
        }

        /// <summary>
        /// Stop tracing. Return tracefile name so that it can be resumed again.
        /// </summary>
        /// <exception cref="Exception">No exception expected from this method,</exception>
        /// <returns>Empty string if no tracing file is specified</returns>
        private static string StopTracing(ref DefaultTraceListener drl) {
            string retVal = string.Empty;
            try 
            {
                // The cast throws if the listener named Default is of another type. The catch then
                // returns an empty string and drl stays null.
                drl = (DefaultTraceListener)Trace.Listeners["Default"];                            
                if (drl != null)
                {
                    retVal = drl.LogFileName;
                    // An empty LogFileName stops the listener from writing to its file.
                    drl.LogFileName = string.Empty;
                }
            }
            catch { }
            return retVal;
        }

        /// <summary>
        /// Read C:\ProgramData\MIVOLIX\DCPS as zip in binary encoded Base64 string.
        /// If zip file creation fails, this method will return empty string
        /// </summary>
        /// <returns></returns>
        internal string CreateBackupData() {
            // Empty is the failure result. Any exception while zipping or reading ends up here,
            // with no error reported to the caller.
            string retVal = string.Empty;
            string tempFile = Path.GetTempFileName();
            try
            {
                string workingFolder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\DCPS");

                Mivolix.IO.ZipHelper zip = new ZipHelper();
                zip.ZipDirectory(workingFolder);
                // The zip goes to a temp file first and is then read whole into memory, so the
                // full backup is held as bytes and again as a Base64 string.
                zip.Save(tempFile);
                using (FileStream fs = new FileStream(tempFile, FileMode.Open))
                {
                    byte[] bytes = new byte[fs.Length];
                    fs.Read(bytes, 0, bytes.Length);
                    retVal = System.Convert.ToBase64String(bytes);
                }
                Debug.WriteLine("Backupdata: " + retVal.Length.ToString());
            }
            catch { }
            try
            {
                // The temp file is deleted whether the backup worked or not.
                if (File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
                
            }
            catch { }
            return retVal;
        }

        internal void SendMail(string[] recipientsAddress, string subject, string body)
        {

            try
            {
				// A new mail action is built for each call, and every recipient is added before
				// DoAction sends the message.
				MailActionSrvImpl mAct = new MailActionSrvImpl();
                mAct.Subject = subject;
                mAct.Body = body;
                foreach (string item in recipientsAddress)
                {
                    
                    ContactInfo mr = new ContactInfo();
					// Addresses are trimmed, so input such as "a@x, b@y" split on the comma still
					// gives clean addresses.
					mr.MailAddress = item.Trim();
                    mAct.AddRecipient(mr);
                }
                
                mAct.DoAction();
                
            }
            catch (Exception ed)
            {
                Debug.WriteLine(ed);
                
                // Any failure, including a null recipient array, reaches the remote caller as a
                // FaultException with the original message.
                throw new FaultException(ed.Message);
            }
        }

        internal void OnScanEnd(Guid scannerId, Guid ticketId) {
            // Marking ScanEnd frees the job's admission slot at once, while its record stays in
            // the table for the report built from its final log entry. An unknown ticket changes
            // nothing.
            lock (jobTable)
            {
                foreach (PublishedJob j in jobTable)
                {
                    if (j.TicketId == ticketId)
                    {
                        j.ScanEnd = true;
                        Debug.WriteLine("Scan is finished by job runner.");
                        break;
                    }
                }
            }
        }

        internal void ResetData() {
            // Rebuilds managers and reloads settings; the job table and consumable history
            // survive.
            InitializeService();
        }


    

        /// <summary>
        ///Check if some error condition exists. 
        /// </summary>
        internal void CheckSystemErrors() {
            DCPSLogger.WriteLine(DateTime.Now.ToString() + " - Checking System Status....");

            try
            {
                // Default threshold in MB, replaced by the FreeDiskSpaceWarningLimit setting when
                // it parses as an int.
                long warningLimitInMB = 100;
                try {
                    warningLimitInMB = int.Parse(ConfigurationManager.AppSettings["FreeDiskSpaceWarningLimit"]);
                } catch {}

                // Only the drive that holds the common application data folder, where the service
                // keeps its data, is checked.
                DriveInfo d = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));
                
                // 1048576 bytes is one MB, so 90 MB free under a 100 MB limit triggers a warning.
                long freeSpaceInMB = d.AvailableFreeSpace/1048576;
                if (freeSpaceInMB < warningLimitInMB)
                {
                    // While space stays low, warnings go out at most once every 24 hours. The
                    // timestamp is not reset when space recovers, so a new drop within 24 hours of
                    // the last warning is also skipped.
                    if (dateLastFreeSpaceWarning != DateTime.MinValue)
                    {
                        //skip if the last report is within 24 hours.
                        if ((DateTime.Now - dateLastFreeSpaceWarning).TotalHours < 24)
                        {
                            return;
                        }
                    }
                    // Set before the report is built, so if sending throws, no new warning goes
                    // out for another 24 hours.
                    dateLastFreeSpaceWarning = DateTime.Now;

                    
                    string reportBody = GenerateDiskErrorReport();
                    // Guid.Empty stands for a system-wide event not tied to any scanner.
                    ReportListenerManager.SendImmediatelyReport(Guid.Empty, DcpServer.Reporting.NotificationTypes.IMD_System_Error, reportBody);
                }
            }
            catch
            {
            }
           
        }

        private string GenerateDiskErrorReport()
        {
            string mailTitle = Properties.Resources.String_MailTitle + " " + Properties.Resources.String_SystemErrorText;
            StringBuilder sb = new StringBuilder(mailTitle);
            DateTime dt = DateTime.Now;
            sb.AppendLine();
            sb.AppendLine(dt.ToString());
            sb.AppendLine();
            // Free space is measured again here, so the report shows the value at the time it is
            // written.
            DriveInfo d = new DriveInfo(Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)));

            long freeSpaceInMB = d.AvailableFreeSpace / 1048576;
            sb.AppendLine(Properties.Resources.String_FreeSpaceWarning);
            sb.AppendLine();
            sb.AppendLine(Properties.Resources.String_DiskFreeSpace);
            sb.AppendLine(string.Format(Resources.String_MBText, freeSpaceInMB));

            return sb.ToString();

        }

	


		/// <summary>
		/// Maps a stream id to a file of that name in the services folder under the common
		/// application data folder. Callers own the returned stream and must dispose it.
		/// </summary>
		private class ServiceDataManager 
		{
		
			public Stream GetReadableStream(string streamId)
			{
				string servicesFolder = GetServicesFolder();
				// The folder is created on read as well, so the only error for a first run is the
				// missing file itself.
				Directory.CreateDirectory(servicesFolder);
				// FileMode.Open throws when the file does not exist, which the mail loader relies
				// on to fall back to defaults.
				return new FileStream(Path.Combine(servicesFolder, streamId),FileMode.Open);
			}
			private static string GetServicesFolder() {
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\DCPS\Services");
			}

			public Stream GetWritableStream(string streamId)
			{
				string servicesFolder = GetServicesFolder();
				Directory.CreateDirectory(servicesFolder);
				servicesFolder = Path.Combine(servicesFolder, streamId);
				// FileMode.Create overwrites or truncates an existing file, so each write starts
				// from empty.
				return new FileStream(servicesFolder,FileMode.Create);
			}

		}
    }
}
