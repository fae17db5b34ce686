/*
 * Produces catch-up activity reports on a daily, weekly or monthly schedule. OnPeriod chooses the
 * routine for the schedule type. Each routine loops from the last reported time: for every whole
 * period that has ended, it sets FromDate and ToDate, calls Run, moves lastScheduledDateUtc to
 * ToDate and raises ReportGenerated. Run builds one report per monitored scanner through
 * ReportManager and passes the grouped result to each listener added with AddLogListener.
 * isRunning is set while Run works, so OnPeriod returns early during that time.
 */
using System;
using System.Globalization;
using DcpServer;
using DcpServer.Reporting;
using DCPServerService.Properties;
using System.Collections.Generic;

namespace DCPServerService
{
    public class ReportTask : ScheduledTask
    {
        private ScheduleInfo scheduleInfo;
        private int[] NotificationTypes;
        /// <summary>
        /// Scanners to report on; when null, the group is built with no scanner data.
        /// </summary>
        private Guid[] MonitoredScanners;
        /// <summary>
        /// End of the last reported period in UTC; every catch-up loop starts from it and moves it
        /// to ToDate after each Run.
        /// </summary>
        private DateTime lastScheduledDateUtc;
        private volatile bool isRunning;
        /// <summary>
        /// Created by the first AddLogListener call; while it is null, Run collects data but builds
        /// and sends no group report.
        /// </summary>
        private List<IReportLogListener> logListener = null;

        public event EventHandler ReportGenerated;

        public DateTime FromDate
        {
            get;
            protected set;
        }

        public DateTime ToDate
        {
            get;
            protected set;
        }

        public DateTime LastScheduledDateUtc
        {
            get { return lastScheduledDateUtc; }
        }

        public ScheduleType ScheduleType
        {
            get { return scheduleInfo.NotificationScheduleType; }
        }

        public ReportTask(Guid id, DateTime lastReportedDateUtc, ScheduleInfo si, Guid[] monitoredScanners, int[] notificationTypes) : base(id)
        {
            this.lastScheduledDateUtc = lastReportedDateUtc;
            this.MonitoredScanners = monitoredScanners;
            this.NotificationTypes = notificationTypes;

            this.Id = id;
            this.scheduleInfo = si;
        }

        public void AddLogListener(IReportLogListener client)
        {
            if (logListener == null)
            {
                logListener = new List<IReportLogListener>();
            }
            logListener.Add(client);
        }

        /// <summary>
        /// Does nothing while Run is in progress or when no schedule was given; schedule types
        /// other than the three handled here are ignored.
        /// </summary>
        public override void OnPeriod(DateTime dateTimeLocal, TimeSpan reportTimeWindow)
        {
            if (isRunning)
            {
                return;
            }

            if (this.scheduleInfo != null)
            {
                switch (scheduleInfo.NotificationScheduleType)
                {
                    case ScheduleType.Daily:
                        this.RunDailyTask(dateTimeLocal, reportTimeWindow);
                        break;
                    case ScheduleType.Weekly:
                        this.RunWeeklyTask(dateTimeLocal, reportTimeWindow);
                        break;
                    case ScheduleType.Monthly:
                        this.RunMonthlyTask(dateTimeLocal, reportTimeWindow);
                        break;
                }
            }
        }

        private void RunMonthlyTask(DateTime dateTimeLocal, TimeSpan reportTimeWindow)
        {
            // Like the other two routines, this acts only when reportTimeWindow is
            // TimeSpan.MaxValue; any other window does nothing.
            if (reportTimeWindow == TimeSpan.MaxValue)
            {
                while (true)
                {
                    DateTime checkDateTime = this.lastScheduledDateUtc.ToLocalTime();
                    checkDateTime = checkDateTime.AddMonths(1);
                    if (checkDateTime > dateTimeLocal)
                    {
                        break;
                    }

                    // When the next due date falls on today's day of the month, stops until the
                    // scheduled hour has been reached.
                    if (checkDateTime.Day == dateTimeLocal.Day)
                    {
                        if (scheduleInfo.Hour > dateTimeLocal.Hour)
                        {
                            return;
                        }
                    }
                    // Clamps the scheduled day to the month's length. With Day 31 and a due date
                    // in a 28-day February, ToDate is the 28th and FromDate the 31st of January.
                    // The next pass gives ToDate on the 31st of March and FromDate on the 28th of
                    // February, and stops while that ToDate still lies in the future.
                    int daysInMonth = GetDaysInMonth(checkDateTime.Year, checkDateTime.Month);
                    int day = Math.Min(scheduleInfo.Day, daysInMonth);
                    this.ToDate = new DateTime(checkDateTime.Year, checkDateTime.Month, day, this.scheduleInfo.Hour, 0, 0, DateTimeKind.Local);
                    if (this.ToDate > dateTimeLocal)
                    {
                        break;
                    }
                    this.FromDate = this.lastScheduledDateUtc.ToLocalTime();
                    Run();
                    this.lastScheduledDateUtc = this.ToDate.ToUniversalTime(); ;
                    SaveLastScheduledDate();
                }
            }
        }

        public static int GetDaysInMonth(int year, int month)
        {
            var cal = new GregorianCalendar();
            cal.CalendarType = GregorianCalendarTypes.Localized;
            int days = cal.GetDaysInMonth(year, month);
            return days;
        }

        private void RunWeeklyTask(DateTime dateTimeLocal, TimeSpan reportTimeWindow)
        {
            if (reportTimeWindow == TimeSpan.MaxValue)
            {
                while (true)
                {
                    DateTime localLastScheduledDate = this.lastScheduledDateUtc.ToLocalTime();
                    DateTime checkDateTime = localLastScheduledDate.AddDays(7);
                    if (checkDateTime > dateTimeLocal)
                    {
                        break;
                    }

                    // Steps back from the last report date to the scheduled weekday. For example,
                    // a last report on a Wednesday with a Monday schedule gives a period from the
                    // Monday two days earlier to the following Monday, at the scheduled hour.
                    checkDateTime = GetScheduleDayOfWeek(localLastScheduledDate, scheduleInfo.DayOfWeek);
                    this.FromDate = new DateTime(checkDateTime.Year, checkDateTime.Month, checkDateTime.Day, this.scheduleInfo.Hour, 0, 0, DateTimeKind.Local);
                    this.ToDate = FromDate.AddDays(7);
                    // If that period ends today but the scheduled hour has not come yet, stops and
                    // leaves the period for a later call.
                    if (this.ToDate.Day == dateTimeLocal.Day && scheduleInfo.Hour > dateTimeLocal.Hour)
                    {
                        return;
                    }
                    Run();
                    this.lastScheduledDateUtc = ToDate.ToUniversalTime();
                    SaveLastScheduledDate();
                }
            }
        }

        /// <summary>
        /// Walks backwards one day at a time, at most six steps, and keeps the time of day; an
        /// input already on the requested weekday comes back unchanged.
        /// </summary>
        public static DateTime GetScheduleDayOfWeek(DateTime lastSentDateInLocal, DayOfWeek dayOfWeek)
        {
            DateTime result = lastSentDateInLocal;
            while (result.DayOfWeek != dayOfWeek)
            {
                result = result.AddDays(-1);
            }

            return result;
        }

        private void RunDailyTask(DateTime dateTimeLocal, TimeSpan reportTimeWindow)
        {
            if (reportTimeWindow == TimeSpan.MaxValue)
            {
                while (true)
                {
                    DateTime checkDateTime = this.lastScheduledDateUtc.ToLocalTime();
                    checkDateTime = checkDateTime.AddDays(1);
                    // The hour test uses the current time, so before the scheduled hour no missed
                    // day is reported either. For example, with the last report at 08:00 two days
                    // ago, schedule hour 8 and the time now 10:00, two one-day periods are
                    // reported; after that the next due time lies in the future and the loop ends.
                    if (checkDateTime <= dateTimeLocal && scheduleInfo.Hour <= dateTimeLocal.Hour)
                    {
                        this.ToDate = new DateTime(checkDateTime.Year, checkDateTime.Month, checkDateTime.Day, this.scheduleInfo.Hour, 0, 0, DateTimeKind.Local);
                        this.FromDate = this.ToDate.AddDays(-1);
                        Run();
                        this.lastScheduledDateUtc = this.ToDate.ToUniversalTime();
                        SaveLastScheduledDate();
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Only raises ReportGenerated. Callers update lastScheduledDateUtc first, so handlers that
        /// read LastScheduledDateUtc see the end of the period just reported.
        /// </summary>
        private void SaveLastScheduledDate()
        {
            if (ReportGenerated != null)
            {
                ReportGenerated(this, EventArgs.Empty);
            }
        }

        public override void Run()
        {
            try
            {
                // All errors are swallowed here, so the catch-up loops move past a period even
                // when its reporting failed; the finally block always clears isRunning.
                isRunning = true;                
                DcpsGroupReports dcpsReports;
                DCPSLogger.WriteLine("Reporting " + scheduleInfo.NotificationScheduleType.ToString() + " " + this.FromDate.ToString("o") + " - " + this.ToDate.ToString("o"));

                List<DCPSReportData> reports = new List<DCPSReportData>();
                if (this.MonitoredScanners != null)
                {
                    foreach (Guid scannerId in this.MonitoredScanners)
                    {
                        // A scanner whose data collection throws is left out of the group, and the
                        // other scanners are still reported.
                        try
                        {
                            this.AddReportData(reports, scannerId);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if (logListener != null)
                {
                    // The group carries the schedule's title, the local FromDate and ToDate and
                    // the notification types, and the same instance goes to every listener.
                    dcpsReports = new DcpsGroupReports(this.CreateReportName(), reports, this.FromDate, this.ToDate, this.NotificationTypes);
                    var tempLogListener = this.logListener;
                    foreach (IReportLogListener listener in tempLogListener)
                    {
                        listener.Send(dcpsReports);
                    }
                }
            }
            catch{}
            finally
            {
                isRunning = false;
            }
        }

        private string CreateReportName()
        {
            switch (scheduleInfo.NotificationScheduleType)
            {
                case ScheduleType.Daily:
                    return Resources.String_DailyReportTilte;
                case ScheduleType.Weekly:
                    return Resources.String_WeeklyReportTilte;
                case ScheduleType.Monthly:
                    return Resources.String_MonthlyReportTilte;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Collects the scanner's data, generates its report for the period converted to UTC, and
        /// stamps the scanner id on it before adding it to the list.
        /// </summary>
        private void AddReportData(List<DCPSReportData> reports, Guid scannerId)
        {
            var dcpsReport = new ReportManager(scannerId);
            dcpsReport.CollectData();
            DCPSReportData report = dcpsReport.GenerateReport(this.FromDate.ToUniversalTime(), this.ToDate.ToUniversalTime());
            report.ScannerId = scannerId;
            reports.Add(report);
        }
    }
}
