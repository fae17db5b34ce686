/*
 * Turns scanner event logs into plain-text group reports. A ReportManager for each scanner loads
 * tab-separated log files with CollectData, which must run before GenerateReport. GenerateReport
 * then counts job end events inside a date window and returns a DCPSReportData holding totals and
 * per-job results. DcpsGroupReports takes a list of those results and, in ToString, writes a
 * header and then one block per scanner. Each block holds the scanner's identity, scan counts,
 * consumable status and job results, with sections chosen by notification type codes and live
 * status and job names looked up through the service interface.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Net.Security;

namespace DcpServer.Reporting
{
    /// <summary>
    /// Holds one report per scanner plus the period and the section codes; all text is built on
    /// demand in ToString, so nothing is cached and every call queries scanner status again.
    /// </summary>
    public class DcpsGroupReports
    {
        /// <summary>
        /// Rendered in list order; the count of this list is printed as the number of monitored
        /// scanners.
        /// </summary>
        private List<DCPSReportData> scannerReports;

        private string reportName;

        /// <summary>
        /// Keeps the list reference rather than a copy, so later changes to the list show up in the
        /// next ToString.
        /// </summary>
        public DcpsGroupReports(string reportName, List<DCPSReportData> reports, DateTime fromDate, DateTime toDate, int[] notificationTypes)
        {
            this.reportName = reportName;
            this.scannerReports = reports;
            this.FromDate = fromDate;
            this.ToDate = toDate;
            this.NotificationTypes = notificationTypes;
        }

        /// <summary>
        /// Builds the header with the generation time and the period, then one block per scanner
        /// ending with a separator line; the period is printed as given, with no time zone
        /// conversion.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(reportName);
            sb.AppendLine(Properties.Resources.String_ReportDate + " " + DateTime.Now.ToString());

            sb.AppendLine("============================");
            sb.AppendLine(Properties.Resources.String_ReportingPeriod);
            sb.AppendLine(" " + this.FromDate.ToString("[yyyy-MM-dd HH:mm:ss]") + " - " + this.ToDate.ToString("[yyyy-MM-dd HH:mm:ss]"));
            sb.AppendLine("============================");
            sb.AppendLine(Properties.Resources.String_MonitoredScannerCount + " " + this.scannerReports.Count.ToString());
            sb.AppendLine();

            // Each section is off unless its code is in NotificationTypes: 4 turns on scan counts,
            // 5 consumable status and 6 job results. A null array or only unknown codes leave all
            // three off, so only scanner identity is printed; duplicate codes are harmless.
            bool includeScanCount = false;
            bool includeConsumableStatus = false;
            bool includeJobCount = false;
            if (this.NotificationTypes != null)
            {
                foreach (int notificationType in this.NotificationTypes)
                {
                    if (5 == notificationType)
                    {
                        includeConsumableStatus = true;
                    }
                    if (4 == notificationType)
                    {
                        includeScanCount = true;
                    }
                    if (6 == notificationType)
                    {
                        includeJobCount = true;
                    }
                }
            }
            foreach (DCPSReportData report in this.scannerReports)
            {
                // The service and its managers are fetched again for each scanner; the job manager
                // is used only for job names.
                IDCPSServiceInterface serviceInterface = DCPSServiceInterface.GetServiceInterface();
                IScannerManager scannerManager = serviceInterface.GetScannerManager();
                IJobManager jobManager = serviceInterface.GetJobManager();

                ScannerInfo scannerInfo = scannerManager.GetScannerById(report.ScannerId);
                // An unknown scanner id yields one fallback line in place of the identity, scan
                // and consumable sections, but its job results are still printed.
                if (scannerInfo != null)
                {
                    sb.AppendLine(Properties.Resources.String_ScannerName + " " + scannerInfo.Name);
                    sb.AppendLine(Properties.Resources.String_Location + " " + scannerInfo.LocationDescription);
                    sb.AppendLine(Properties.Resources.String_Address + " " + scannerInfo.Address);

                    Dictionary<string, string> scannerStatus = scannerManager.GetScannerStatus(report.ScannerId);
                    // MinValue marks an unknown update time. It stays so when the key is missing
                    // or the text does not parse, and both helpers then print their fallback text.
                    DateTime updateTime = DateTime.MinValue;
                    if (scannerStatus.ContainsKey("UpdateDateUtc"))
                    {
                        DateTime.TryParse(scannerStatus["UpdateDateUtc"], out updateTime);
                    }

                    if (includeScanCount)
                    {
                        // Pages counted from the log within the period, followed by the counters
                        // reported in the scanner's status.
                        sb.AppendLine(Properties.Resources.String_TotalPagesInPeriod + " " + report.TotalScan.ToString());
                        AddScanCount(sb, scannerStatus, updateTime);
                    }

                    if (includeConsumableStatus)
                    {
                        AddConsumableStatus(sb, scannerStatus, updateTime);
                    }
                }
                else
                {
                    sb.AppendLine(Properties.Resources.String_CannotGetScannerInfo);
                }
                sb.AppendLine();

                // add job result
                if (includeJobCount)
                {
                    AppendJobResult(sb, report, jobManager);
                }

                sb.AppendLine("============================\n");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Prints count/limit for the first consumable only when both keys exist, both parse as
        /// integers, neither is -1 and the update time is known; e.g. ConsumableCount1 "30" and
        /// ConsumableLimit1 "100" give 30/100 with the update time. Every other case prints one
        /// fallback line, so exactly one line is always added.
        /// </summary>
        private static void AddConsumableStatus(StringBuilder sb, Dictionary<string, string> scannerStatus, DateTime updateTime)
        {
            int consumableCount = 0;
            bool valid = false;
            int consumableLimit = 0;
            if (scannerStatus.ContainsKey("ConsumableCount1"))
            {
                if (Int32.TryParse(scannerStatus["ConsumableCount1"], out consumableCount))
                {
                    if (scannerStatus.ContainsKey("ConsumableLimit1"))
                    {
                        if (Int32.TryParse(scannerStatus["ConsumableLimit1"], out consumableLimit))
                        {
                            if (consumableLimit != -1 && consumableCount != -1 && updateTime != DateTime.MinValue)
                            {
                                sb.AppendLine(Properties.Resources.String_AssemblyKitStatus + " " + consumableCount.ToString() + "/" + consumableLimit.ToString() + " (" + Properties.Resources.String_LastStatusUpdate + ": " + updateTime.ToString() + ")");
                                valid = true;
                            }
                        }
                    }
                }
            }

            if (!valid)
            {
                sb.AppendLine(Properties.Resources.String_AssemblyKitStatus + " Cannot get valid status.");
            }
        }

        /// <summary>
        /// Adds the ADF and flatbed counters, skipping a missing, unparsable or -1 value; e.g. ADF
        /// "120" and flatbed "-1" give 120, and if both are absent the total is 0. The sum is
        /// printed only when the update time is known.
        /// </summary>
        private static void AddScanCount(StringBuilder sb, Dictionary<string, string> scannerStatus, DateTime updateTime)
        {
            int scanCount = 0;
            int count = 0;
            if (scannerStatus.ContainsKey("ADFScanCount"))
            {
                if (Int32.TryParse(scannerStatus["ADFScanCount"], out count))
                {
                    if (count != -1)
                    {
                        scanCount += count;
                    }
                }
            }
            if (scannerStatus.ContainsKey("FlatbedScanCount"))
            {
                if (Int32.TryParse(scannerStatus["FlatbedScanCount"], out count))
                {
                    if (count != -1)
                    {
                        scanCount += count;
                    }
                }
            }

            if (updateTime == DateTime.MinValue)
            {
                sb.AppendLine(Properties.Resources.String_TotalPages + " Cannot get valid scan status.");
            }
            else
            {
                sb.AppendLine(Properties.Resources.String_TotalPages + ": " + scanCount.ToString() + " (" + Properties.Resources.String_LastStatusUpdate + ": " + updateTime.ToString() + ")");
            }
        }
        /// <summary>
        /// Writes the period totals, then for each job in the report its name and its success and
        /// error counts. jobResultCount counts every job listed, so the no-job message appears only
        /// when the report has no job ids at all.
        /// </summary>
        private static void AppendJobResult(StringBuilder sb, DCPSReportData report, IJobManager jobManager)
        {
            sb.AppendLine(Properties.Resources.String_TotalJobSuccess + " " + report.Total.SuccessCount.ToString());
            sb.AppendLine(Properties.Resources.String_TotalJobError + " " + report.Total.ErrorCount.ToString());
            sb.AppendLine();
            sb.AppendLine(Properties.Resources.String_JobResult);
            int jobResultCount = 0;

            JobInfo jobInfo;
            JobResult result;
            foreach (Guid jobId in report.JobIDs)
            {
                sb.AppendLine();
                try
                {
                    // Any exception from the job manager is caught, and the job is then listed by
                    // its Guid instead of its name.
                    jobInfo = jobManager.GetJobInfoFromUid(report.ScannerId, jobId);
                    sb.AppendLine(Properties.Resources.String_JobName + " " + jobInfo.Name);
                }
                catch
                {
                    sb.AppendLine(Properties.Resources.String_JobName + " " + jobId.ToString());    // add jobId if get job info failed
                }

                // Null when no result was stored for this id; the counts are then left out but the
                // name line stays.
                result = report.GetResult(jobId);
                if (result != null)
                {
                    sb.AppendLine(Properties.Resources.String_Success + ": " + result.SuccessCount.ToString());
                    sb.AppendLine(Properties.Resources.String_Error + ": " + result.ErrorCount.ToString());
                }
                jobResultCount++;
            }
            if (jobResultCount == 0)
            {
                sb.AppendLine(" " + Properties.Resources.String_NoJobIsReported);
            }
        }

        public DateTime FromDate { get; protected set; }
        public DateTime ToDate { get; protected set; }

        /// <summary>
        /// Codes that select report sections; settable after construction and read only when
        /// ToString runs.
        /// </summary>
        public int[] NotificationTypes { get; set; }
    }

    /// <summary>
    /// Result of one GenerateReport call for a scanner: totals over the window, scanned pages and
    /// one result per job id.
    /// </summary>
    public class DCPSReportData
    {
        /// <summary>
        /// Keyed by job id; its keys also drive JobIDs, so a job is reported only if a result was
        /// stored for it.
        /// </summary>
        private Dictionary<Guid, JobResult> jobResults = new Dictionary<Guid, JobResult>();
        public JobResult Total { get; set; }

        public long TotalScan { get; set; }

        /// <summary>
        /// Stores or replaces the result for a job; a second call with the same id overwrites the
        /// first.
        /// </summary>
        public void SetReult(Guid jobId, JobResult result)
        {
            jobResults[jobId] = result;
        }

        public JobResult GetResult(Guid jobId)
        {
            if (jobResults.ContainsKey(jobId))
            {
                return jobResults[jobId];
            }
            return null;
        }

        public Guid ScannerId { get; set; }

        /// <summary>
        /// Yields the keys lazily in dictionary order, which is unspecified; adding a result while
        /// this is being enumerated makes the enumeration throw.
        /// </summary>
        public IEnumerable<Guid> JobIDs
        {
            get
            {
                foreach (Guid jobId in this.jobResults.Keys)
                {
                    yield return jobId;
                }
            }
        }
    }

    /// <summary>
    /// Reads one scanner's event logs into memory and summarises them by period. Entries are kept
    /// in the order they were added, and GenerateReport relies on that order being ascending by
    /// date.
    /// </summary>
    public class ReportManager
    {
        /// <summary>
        /// Event qualifier values found in the logs; only the two end events are counted, while
        /// start events only register their job.
        /// </summary>
        public enum JobEventQualifies
        {
            StartSuccess = 0x8001,
            StartError = 0x8002,
            EndError = 0x8003,
            EndSuccess = 0x8004
        }

        /// <summary>
        /// One parsed log line, with its time already in UTC.
        /// </summary>
        private class LogEntry
        {
            public LogEntry(DateTime dateUtc, DcpEventLogEntryType entryType, int eventQualifier, Guid jobId, Guid ticketId, Guid destinationId, int scanCount)
            {
                this.LogDate = dateUtc;
                this.EntryType = entryType;
                this.EventQualifier = eventQualifier;
                this.JobId = jobId;
                this.TicketId = ticketId;
                this.ScanCount = scanCount;
            }

            public DateTime LogDate { get; set; }

            public DcpEventLogEntryType EntryType { get; set; }

            public int EventQualifier { get; set; }

            public Guid JobId { get; set; }

            public Guid TicketId { get; set; }

            public int ScanCount { get; set; }

        }

        /// <summary>
        /// Mutable per-job tally filled while counting and copied into a JobResult afterwards.
        /// </summary>
        private class JobStatus
        {
            public int SuccessCount;
            public int ErrorCount;

            public void AddSuccessCount()
            {
                this.SuccessCount++;
            }
        }

        /// <summary>
        /// All entries loaded so far, in load order; nothing here clears it, so each CollectData or
        /// ParseFile call appends to it.
        /// </summary>
        private List<LogEntry> logData = new List<LogEntry>();
        private long scanCount;
        Guid scannerId;

        public ReportManager(Guid scannerId)
        {
            this.scannerId = scannerId;
        }

        /// <summary>
        /// Appends without sorting or de-duplication, so entries must arrive in ascending date
        /// order for GenerateReport to find the right window.
        /// </summary>
        public void AddLogEntry(DateTime dateUtc, DcpEventLogEntryType entryType, int eventQualifier, Guid jobId, Guid ticketId, Guid destinationId, int scanCount)
        {
            logData.Add(new LogEntry(dateUtc, entryType, eventQualifier, jobId, ticketId, destinationId, scanCount));
        }

        /// <summary>
        /// Generate report for scanner within a time period.
        /// </summary>
        /// <returns>Report</returns>
        public DCPSReportData GenerateReport(DateTime fromDate, DateTime toDate)
        {
            // -1 means not found. With no data, or with no entry at or after fromDate, a report
            // with zero totals and no jobs is returned.
            int indexFrom = -1;
            int indexTo = -1;
            DCPSReportData report = new DCPSReportData();
            if (this.logData.Count == 0)
            {
                report.ScannerId = this.scannerId;
                report.Total = new JobResult(0, 0);
                report.TotalScan = 0;
                return report;
            }

            
            // find the FromDate and ToDate
            {
                // Linear scan: indexFrom is the first entry at or after fromDate and indexTo the
                // last entry at or before toDate, both inclusive. E.g. with entries at 10:00,
                // 11:00 and 12:00, fromDate 10:30 and toDate 11:30, indexFrom is 1. The 12:00
                // entry is the first past toDate, so indexTo is 1 and only the 11:00
                // entry is counted.
                int i = 0;
                for (; i < this.logData.Count; i++)
                {
                    if (fromDate <= logData[i].LogDate)
                    {
                        indexFrom = i;
                        break;
                    }
                }
                if (indexFrom == -1)
                {
                    report.ScannerId = this.scannerId;
                    report.Total = new JobResult(0, 0);
                    report.TotalScan = 0;
                    return report;
                }
                i = indexFrom;
                for (; i < this.logData.Count; i++)
                {
                    if (toDate < logData[i].LogDate)
                    {
                        // When the entry at indexFrom is already past toDate, indexTo falls
                        // below indexFrom and nothing is counted.
                        indexTo = i - 1;
                        break;
                    }
                }
                // No entry lies after toDate, so the window runs to the last entry.
                if (i == this.logData.Count)
                {
                    indexTo = Math.Max(indexFrom, this.logData.Count - 1);
                }
                indexTo = Math.Min(this.logData.Count - 1, indexTo);
            }
            // count
            Dictionary<Guid, JobStatus> jobStatusTable = new Dictionary<Guid, JobStatus>();
            long errorCount = 0;
            long successCount = 0;
            this.scanCount = 0;
            for (int i = indexFrom; i <= indexTo; i++)
            {
                // Every entry in the window registers its job, so a job with only start events
                // still appears with zero counts.
                JobStatus jobStatus = null;
                if (jobStatusTable.ContainsKey(logData[i].JobId))
                {
                    jobStatus = jobStatusTable[logData[i].JobId];
                }
                if (jobStatus == null)
                {
                    jobStatusTable[logData[i].JobId] = new JobStatus();
                    jobStatus = jobStatusTable[logData[i].JobId];
                }

                // Only end events count, each one adding its own scan count; a job that ends
                // several times in the window is counted each time.
                if (logData[i].EventQualifier == (int)JobEventQualifies.EndSuccess)
                {
                    jobStatus.SuccessCount++;
                    successCount++;
                    scanCount += logData[i].ScanCount;
                }

                if (logData[i].EventQualifier == (int)JobEventQualifies.EndError)
                {
                    jobStatus.ErrorCount++;
                    errorCount++;
                    scanCount += logData[i].ScanCount;
                }
            }
            // Copies each tally into the report; the per-job counts are int while the totals are
            // long.
            foreach (Guid id in jobStatusTable.Keys)
            {
                report.SetReult(id, new JobResult(jobStatusTable[id].SuccessCount, jobStatusTable[id].ErrorCount));
            }
            report.Total = new JobResult(successCount, errorCount);
            report.TotalScan = this.scanCount;
            report.ScannerId = this.scannerId;
            return report;
        }

        /// <summary>
        /// Collect recent event log data
        /// </summary>
        public void CollectData()
        {
            // An empty scanner id means there is nothing to read, so no files are touched.
            if (Guid.Empty == scannerId)
            {
                return;
            }

            // Only the directory of this path is used: every .log file in it is read, sorted by
            // name, so entries are appended in file-name order. Any exception, such as a missing
            // directory, is swallowed and leaves logData as loaded so far.
            string filePath = ScannerDataStoreManager.GetLogFilePath(scannerId);
            
            try
            {
                string directoryPath = Path.GetDirectoryName(filePath);

                string[] files = Directory.GetFiles(directoryPath, "*.log");
                Array.Sort(files);
                foreach (string s in files)
                {
                    ParseFile(s);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reads the file as UTF-8, honouring a byte order mark, one entry per line, and stops at
        /// the first empty line. A missing file is skipped, and any error ends reading of this file
        /// while keeping the entries already added.
        /// </summary>
        public void ParseFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    using (StreamReader sr = new StreamReader(path, System.Text.Encoding.UTF8, true))
                    {
                        string line = sr.ReadLine();
                        while (string.Empty != line)
                        {
                            ParseLine(line);
                            line = sr.ReadLine();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Expects tab-separated fields: 0 the timestamp, 1 the entry type, 2 the event qualifier,
        /// 5 the job id, 6 the ticket id and 7 the scan count. A line with fewer than eight fields,
        /// or with a bad date, number or Guid, throws inside the try and is dropped; only an
        /// unparsable scan count is tolerated and becomes 0.
        /// </summary>
        private void ParseLine(string line)
        {
            string[] sa = line.Split('\t');
            try
            {
                string s = sa[0].Trim();
                // RoundtripKind keeps the zone suffix. Times without a Z go through
                // ToUniversalTime, which treats an unspecified time as local, so all stored dates
                // are UTC when compared with the report window.
                DateTime time = DateTime.Parse(s, null, System.Globalization.DateTimeStyles.RoundtripKind);
                if (time.Kind != DateTimeKind.Utc)
                {
                    time = time.ToUniversalTime();
                }

                int count = 0;
                Int32.TryParse(sa[7], out count);

                AddLogEntry(time, (DcpEventLogEntryType)int.Parse(sa[1]), int.Parse(sa[2]), new Guid(sa[5]), new Guid(sa[6]), Guid.Empty, count);
            }
            catch (Exception)
            {
                // Invalid line
            }
        }
    }
}
