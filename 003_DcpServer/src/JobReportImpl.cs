/*
 * Builds plain-text reports for finished scan jobs and for consumable warnings, using localized
 * labels from the resources. GenerateReport looks up the scanner and the job through the service
 * manager, then appends a header, a job detail section and a footer to one StringBuilder in that
 * order. The first line is always the title, which the mail sender uses as the subject, so nothing
 * may be written before it. Destination type names are fetched once and cached for the life of the
 * instance.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace DcpServer
{
    /// <summary>
    /// Generate job report document.
    /// </summary>
	class JobReportImpl
	{
        /// <summary>
        /// Event qualifier values that mark a job as ended with success or with an error; any other
        /// value gets no title and no page count.
        /// </summary>
        private const int JobEndedSuccessQualifier = (int)JobEventQualifies.EndSuccess;
        private const int JobEndedErrorQualifier = (int)JobEventQualifies.EndError;

		private DocumentCaptureServiceManager dcpsService;
        /// <summary>
        /// Maps a destination type id to its friendly name; GetActionInfo fills it on first use and
        /// never refreshes it.
        /// </summary>
        private Dictionary<Guid, String> typeNameCache;
		
		/// <summary>
		/// Initializes a new instance of the JobReportImpl class.
		/// </summary>
		public JobReportImpl(DocumentCaptureServiceManager service)
		{
			this.dcpsService = service;
		}

        /// <summary>
        /// Generate report document.
        /// </summary>
        /// <param name="entry">Generate report content from this entry.</param>
        /// <param name="jobRecord">Generate report content from this published job.</param>
        /// <returns>Report document.</returns>
        public String GenerateReport(DCPSEventLogEntry entry, PublishedJob jobRecord)
        {
            // Record of job.
            if (jobRecord == null)
            {
                // Without a published job there is no report, and the caller gets an empty string.
                return String.Empty;
            }

            ScannerInfo si = this.dcpsService.ScannerManager.GetScanner(jobRecord.ScannerId);
            // The time is taken once and shared by the header and the job section, so the shown
            // end time and the computed duration agree.
            DateTime date = DateTime.Now;

            JobManagerImpl jobManager = this.dcpsService.GetJobManager(jobRecord.ScannerId);
            JobInfo ji = jobManager.GetJobInfo(jobRecord.JobId);

            // Order matters: the header creates the builder with the title as its first line, and
            // the later sections append to it.
            StringBuilder sb = this.CreateReportHeader(date, entry, ji);
            this.CreateJobReportSection(entry, jobRecord, si, date, sb, ji);
            CreateReportFooter(entry, sb);

            return sb.ToString();
        }

        /// <summary>
        /// Create footer of report.
        /// </summary>
        /// <param name="entry">Creater report content by this entry.</param>
        /// <param name="sb">Report is written in this StringBuider.</param>
        private static void CreateReportFooter(DCPSEventLogEntry entry, StringBuilder sb)
        {
            // A separator line, then the ticket id with no trailing newline as the report's last
            // line.
            sb.Append("================" + Environment.NewLine);
            sb.Append("Ticket ID: " + entry.TicketId.ToString());
        }

        /// <summary>
        /// Get acquired number of pages.
        /// </summary>
        /// <param name="entry">Get scan pages from this.</param>
        /// <returns>Scan pages.</returns>
        public static String GetScanPages(DCPSEventLogEntry entry)
        {
            // Use trigger
            if (entry.EventQualifiers == JobEndedSuccessQualifier ||
                entry.EventQualifiers == JobEndedErrorQualifier)
            {
                // The value is parsed and printed again, so " 12 " becomes "12" and a non-numeric
                // value gives an empty string, just as any other qualifier does.
                string scannedCount = entry.GetProperty("ScanPages");
                if (!String.IsNullOrEmpty(scannedCount))
                {
                    int actcount = 0;
                    if (Int32.TryParse(scannedCount, out actcount))
                    {
                        return actcount.ToString();
                    }
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Create job detail report.
        /// </summary>
        /// <param name="entry">Creating report content by this entry.</param>
        /// <param name="jobRecord">Creating report content by this jobRecord.</param>
        /// <param name="si">Scanner information.</param>
        /// <param name="date">Created date</param>
        /// <param name="sb">Report is written in this StringBuider.</param>
        /// <param name="ji">Job information</param>
        private void CreateJobReportSection(DCPSEventLogEntry entry, PublishedJob jobRecord, ScannerInfo si, DateTime date, StringBuilder sb, JobInfo ji)
        {
            // Scanner info
            sb.AppendLine(Properties.Resources.String_ScannerName + " " + si.Name);
            sb.AppendLine(Properties.Resources.String_Location + " " + si.LocationDescription);
            sb.AppendLine(Properties.Resources.String_Address + " " + entry.DeviceUri);
            sb.AppendLine();

            // Job info
            sb.AppendLine(Properties.Resources.String_JobName + " " + ji.Name);
            sb.AppendLine(Properties.Resources.String_StartTime + " " + jobRecord.TimeStarted.ToLocalTime().ToString());
            sb.AppendLine(Properties.Resources.String_EndTime + " " + date.ToLocalTime().ToString());
            // Elapsed time from job start to report time; the cast to long drops the fraction, so
            // 95.8 seconds is shown as 95.
            TimeSpan timeDiff = date - jobRecord.TimeStarted;

            sb.AppendLine(Properties.Resources.String_Duration + " " + ((long)timeDiff.TotalSeconds).ToString() + Properties.Resources.String_Second);
            sb.AppendLine(Properties.Resources.String_ScanPages + " " + GetScanPages(entry));
            // The destination id comes from the ActionUid event property, and an empty id gives an
            // empty destination.
            string actionName = this.GetActionInfo(jobRecord, ji, entry.GetProperty("ActionUid"));
            sb.AppendLine(Properties.Resources.String_Destination + ": " + actionName);

            int outFileCount = 0;
            // File names are read from the properties OutFile0 up to OutFile(n-1). A missing or
            // non-numeric OutFileCount leaves out the heading; a count of 0 prints the heading
            // with no names, and empty entries are skipped.
            if (Int32.TryParse(entry.GetProperty("OutFileCount"), out outFileCount))
            {
                sb.AppendLine(Properties.Resources.String_SendFileName);
                for (int index = 0; index < outFileCount; index++)
                {
                    string value = entry.GetProperty("OutFile" + index.ToString(CultureInfo.InvariantCulture));
                    if (!String.IsNullOrEmpty(value))
                    {
                        sb.AppendLine(" " + value);
                    }
                }
            }

            sb.AppendLine();            
        }

        /// <summary>
        /// Get action name.
        /// </summary>
        /// <param name="jobRecord">Job record</param>
        /// <param name="ji">Job information.</param>
        /// <param name="actionUid">Destination unique id</param>
        /// <returns>Destination name.</returns>
        private String GetActionInfo(PublishedJob jobRecord, JobInfo ji, String actionUid)
        {
            if (String.IsNullOrEmpty(actionUid))
            {
                return String.Empty;
            }

            String actionName = String.Empty;
            // Any failure here, such as an ActionUid that is not a Guid or a setting without a
            // Name key, is swallowed and leaves the result empty.
            try
            {
                JobManagerImpl jobManager = this.dcpsService.GetJobManager(jobRecord.ScannerId);
                // The job manager is only tested for null; the lookups themselves go through the
                // destination manager.
                if (jobManager != null)
                {
                    // The cache is filled once, with names in the UI culture of that moment. A
                    // later culture change does not relabel them, and a repeated TypeId keeps the
                    // last name.
                    if (typeNameCache == null)
                    {
                        typeNameCache = new Dictionary<Guid, String>();
                        DestinationDefinition[] typeDefs = dcpsService.DestinationManagerService.GetTypes();

                        // Set all destination name.
                        foreach (DestinationDefinition typeDef in typeDefs)
                        {
                            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
                            string lang = cultureInfo.IetfLanguageTag;
                            typeNameCache[typeDef.TypeId] = typeDef.GetFriendlyName(lang, String.Empty);
                        }
                    }

                    // The setting is looked up by scanner, destination type and action id, and the
                    // result is its Name followed by the type name in parentheses; a Name "Scans"
                    // with a type named "Folder" gives "Scans(Folder)", and an uncached type gives
                    // "Scans()".
                    Dictionary<string, string> valuePair = dcpsService.DestinationManagerService.GetDestinationSetting(jobRecord.ScannerId, 
                                                                                                                         ji.DestinationTypeId, 
                                                                                                                         new System.Guid(actionUid));
                    if (valuePair != null)
                    {
                        String typeName = String.Empty;
                        if (typeNameCache.ContainsKey(ji.DestinationTypeId))
                        {
                            typeName = typeNameCache[ji.DestinationTypeId];
                        }
                        actionName = valuePair["Name"] + "(" + typeName + ")";
                    }
                }
            }
            catch { }
            return actionName;
        }

        /// <summary>
        /// Report content title.
        /// </summary>
        /// <param name="date">The date time that report was created.</param>
        /// <param name="entry">Report content is made from this.</param>
        /// <param name="ji">Job information.</param>
        /// <returns>Report title document.</returns>
        private StringBuilder CreateReportHeader(DateTime date, DCPSEventLogEntry entry, JobInfo ji)
        {
            String title = String.Empty;
            // Only the two job-ended qualifiers produce a title; any other leaves the first line
            // empty, and that empty line becomes the mail subject.
            if (entry.EventQualifiers == JobEndedSuccessQualifier)
            {
                title = Properties.Resources.String_MailTitle + " " + String.Format(Properties.Resources.String_JobSuccessTitle, ji.Name);
            }
            if (entry.EventQualifiers == JobEndedErrorQualifier)
            {
                title = Properties.Resources.String_MailTitle + " " + String.Format(Properties.Resources.String_JobErrorTitle, ji.Name);
            }

            StringBuilder sb = new StringBuilder(title);
            sb.AppendLine();
            sb.AppendLine(date.ToString());
            // Use job
            if (entry.EntryType == DcpEventLogEntryType.Error)
            {
                // The success or error lines follow EntryType rather than the qualifier, so the
                // body's status is decided separately from the title.
                sb.AppendLine(Properties.Resources.String_JobError);
                string errorMessage = entry.GetProperty("Error");
                // A missing message is turned into an empty string, so the reason line ends with
                // just its label.
                if (String.IsNullOrEmpty(errorMessage))
                {
                    errorMessage = String.Empty;
                }
                sb.AppendLine(Properties.Resources.String_ErrorReason + " " + errorMessage);
            }
            else
            {
                sb.AppendLine(Properties.Resources.String_JobSuccess);
            }

            return sb;
        }

        /// <summary>
        /// Generate a report of consumable warning like toner low.
        /// </summary>
        /// <param name="entry">A log entry of warning</param>
        /// <returns>Report document</returns>
        public String GenerateConsumableWarning(DCPSEventLogEntry entry)
        {
            // A fixed title is followed by the time, the scanner details, the status and the
            // warning text.
            String title = Properties.Resources.String_MailTitle + " " + Properties.Resources.String_AssemblyKitWarning;

            StringBuilder sb = new StringBuilder(title);
            DateTime date = DateTime.Now;
            sb.AppendLine();
            sb.AppendLine(date.ToString());
            sb.AppendLine();

            // Scanner info
            ScannerInfo si = this.dcpsService.ScannerManager.GetScanner(entry.ScannerId);
           
            sb.AppendLine(Properties.Resources.String_ScannerName + " " + si.Name);
            sb.AppendLine(Properties.Resources.String_Location + " " + si.LocationDescription);
            sb.AppendLine(Properties.Resources.String_Address + " " + entry.DeviceUri);
            int val = 0;
            int limit = 0;
            // The status line appears only when both the count and the limit parse, and it is
            // shown as count / limit, for example 950 / 1000.
            if (Int32.TryParse(entry.GetProperty("ConsumableCount1"), out val) && Int32.TryParse(entry.GetProperty("ConsumableLimit1"), out limit))
            {
                sb.AppendLine(Properties.Resources.String_AssemblyKitStatus + " " + val.ToString() + " / " + limit.ToString());
            }
            sb.AppendLine();
            sb.AppendLine(Properties.Resources.String_ConsumableWariningText);

            return sb.ToString();
        }
	}
}
