/*
 * Keeps each user group's last report times in a ReportData XML file, in a per-group folder under
 * the common application data folder. ReadLastScheduledDate loads the file and falls back to a
 * blank record with MinValue dates when the file is missing or unreadable. It then picks the date
 * for the schedule type and initializes or clamps it in memory only. SaveLastScheduledDate reloads
 * the file, replaces only the field for the task's schedule type and rewrites the whole record, so
 * the other two dates are kept. The service calls Read while it builds tasks and calls Save on a
 * group change and after each generated report.
 */
namespace DCPServerService.Reporting
{
    using System;
    using System.IO;
    using System.Text;
    using System.Xml;
    using System.Xml.Serialization;

    using DcpServer;

    class ReportScheduler
    {
        public static void SaveLastScheduledDate(ReportTask task)
        {
            try
            {
                // The current file is read first so that the dates for the other two schedule
                // types are written back unchanged.
                var data = GetGroupDateTime(task.Id);
                // 보고서 생성할 때 UTC시간 중에 Second만 설정해서 대체하면 DST에 따라서는 시간이 이상하게 설정됨으로 항상 UTC 시간으로 보고서 스케쥴날짜 저장.
                if (task.ScheduleType == ScheduleType.Monthly)
                {
                    data.MonthlyLastScheduledDate = task.LastScheduledDateUtc.ToUniversalTime();
                }
                if (task.ScheduleType == ScheduleType.Weekly)
                {
                    data.WeeklyLastScheduledDate = task.LastScheduledDateUtc.ToUniversalTime();
                }
                if (task.ScheduleType == ScheduleType.Daily)
                {
                    data.DailyLastScheduledDate = task.LastScheduledDateUtc.ToUniversalTime();
                }

                // An empty path from a failed folder creation makes the StreamWriter throw, and
                // the catch below drops the save without notice.
                var reportPath = GetReportPath(task.Id);

                var ser = new XmlSerializer(typeof(ReportData));

                // false truncates the file, so every save writes one complete record.
                using (var sw = new StreamWriter(reportPath, false, Encoding.UTF8))
                {
                    ser.Serialize(sw, data);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds CommonApplicationData, then the Groups folder, then the Guid in its hyphenated
        /// form, then ReportData.xml, creating the folder if needed; returns an empty string if
        /// creation fails.
        /// </summary>
        static string GetReportPath(Guid groupId)
        {
            string strDcpsTempDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            strDcpsTempDir = Path.Combine(strDcpsTempDir, "Mivolix\\DCPS\\Groups");
            strDcpsTempDir = Path.Combine(strDcpsTempDir, groupId.ToString());
            try
            {
                if (!Directory.Exists(strDcpsTempDir))
                {
                    Directory.CreateDirectory(strDcpsTempDir);
                }
                var filePath = Path.Combine(strDcpsTempDir, "ReportData.xml");
                return filePath;
            }
            catch
            {

            }
            return string.Empty;
        }
        /// <summary>
        /// initDate is true only for the group that just changed, and it forces a fresh start date.
        /// The returned value is not saved here.
        /// </summary>
        public static DateTime ReadLastScheduledDate(Guid groupId, ScheduleInfo si,bool initDate)
        {
            var dateData = GetGroupDateTime(groupId);
            switch (si.NotificationScheduleType)
            {
                case ScheduleType.Daily:
                    return GetDailyReportDate(initDate, dateData);
                case ScheduleType.Weekly:
                    return GetWeeklyReportDate(si, initDate, dateData);
                case ScheduleType.Monthly:
                    return GetMonthlyReportDate(si, initDate, dateData);
                default:
                    return DateTime.UtcNow;//항상 현재 생성되는것으로 판단.
            }
        }

        /// <summary>
        /// A missing date counts as older than 30 days, because MinValue is far in the past. Days
        /// truncates, so a gap of 30 days and 23 hours gives 30 and keeps the stored date, while 31
        /// days resets it to one day before now.
        /// </summary>
        static DateTime GetDailyReportDate(bool initDate, ReportData data)
        {
            if ((DateTime.UtcNow - data.DailyLastScheduledDate.ToUniversalTime()).Days > 30
                || initDate)
            {
                data.DailyLastScheduledDate = DateTime.Now.AddDays(-1).ToUniversalTime();// 30일 넘게 오프라인 상황이면 하루전으로 설정.
            }
            DCPSLogger.WriteLine("Daily start date is "+data.DailyLastScheduledDate.ToLocalTime().ToString());
            return data.DailyLastScheduledDate;
        }
        static DateTime GetWeeklyReportDate(ScheduleInfo si, bool initDate, ReportData data)
        {
            // MinValue means that no weekly date was ever saved for this group.
            if (data.WeeklyLastScheduledDate == DateTime.MinValue || initDate)
            {
                InitWeeklyReportDate(si, data);
            }

            // A freshly initialized date is at most about a week old, so this reset to seven days
            // back only applies to a stale stored date older than 120 days.
            if ((DateTime.UtcNow - data.WeeklyLastScheduledDate.ToUniversalTime()).Days > 120)
            {
                data.WeeklyLastScheduledDate = DateTime.Now.AddDays(-7).ToUniversalTime();
            }
            return data.WeeklyLastScheduledDate;
        }

        static DateTime GetMonthlyReportDate(ScheduleInfo si, bool initDate, ReportData data)
        {
            if (data.MonthlyLastScheduledDate == DateTime.MinValue || initDate)
            {
                InitMonthlyReportDate(data, si);
            }

            // The same kind of clamp as the weekly one, but with a 365-day limit and a reset to
            // one month back.
            if ((DateTime.UtcNow - data.MonthlyLastScheduledDate.ToUniversalTime()).Days > 365)
            {
                data.MonthlyLastScheduledDate = DateTime.Now.AddMonths(-1).ToUniversalTime();
            }
            return data.MonthlyLastScheduledDate;
        }

        /// <summary>
        /// Takes the date that ReportTask.GetScheduleDayOfWeek gives for now and the configured
        /// weekday, and sets the time to si.Hour:00 local time.
        /// </summary>
        private static void InitWeeklyReportDate(ScheduleInfo si, ReportData data)
        {
            DateTime now = DateTime.Now;
            DateTime scheduleTime = ReportTask.GetScheduleDayOfWeek(now, si.DayOfWeek);
            scheduleTime = new DateTime(scheduleTime.Year, scheduleTime.Month, scheduleTime.Day, si.Hour, 0, 0,DateTimeKind.Local);
            scheduleTime = scheduleTime.ToLocalTime();
            // Only the date parts are compared. When the scheduled weekday is today, the start
            // goes back one week at any hour, so a Monday 09:00 schedule set up on a Monday starts
            // from the previous Monday at 09:00.
            if (now.Year == scheduleTime.Year && now.Month == scheduleTime.Month && now.Day == scheduleTime.Day)
            {
                scheduleTime = scheduleTime.AddDays(-7);
            }
            DCPSLogger.WriteLine("Weekly start date is " + scheduleTime.ToLocalTime().ToString());
            data.WeeklyLastScheduledDate = scheduleTime.ToUniversalTime();
        }

        /// <summary>
        /// Starts from last month's occurrence. si.Day is capped at the day count
        /// ReportTask.GetDaysInMonth gives for last month, so a Day of 31 becomes 30 when last
        /// month had 30 days.
        /// </summary>
        private static void InitMonthlyReportDate(ReportData data, ScheduleInfo si)
        {
            DateTime now = DateTime.Now;
            DateTime tmp = now.AddMonths(-1);
            int day = ReportTask.GetDaysInMonth(tmp.Year, tmp.Month);

            int scheduleDay = Math.Min(day, si.Day);
            tmp = new DateTime(tmp.Year, tmp.Month, scheduleDay, si.Hour, 0, 0, DateTimeKind.Local);

            // With si.Day 10 and Hour 8, on the 20th of the month last month's 10th at 08:00 plus
            // one month is already past, so this month's 10th is stored. On the 5th, last month's
            // 10th is kept.
            if ((tmp.AddMonths(1) < now))
            {
                data.MonthlyLastScheduledDate = tmp.AddMonths(1).ToUniversalTime();
            }
            else
            {
                data.MonthlyLastScheduledDate = tmp.ToUniversalTime();
            }
            DCPSLogger.WriteLine("Monthly start date is " + data.MonthlyLastScheduledDate.ToLocalTime().ToString());
        }

        /// <summary>
        /// Any failure, such as a malformed file or a read error, gives a blank record instead of
        /// an exception. DTDs are prohibited and no resolver is set, so the reader does not process
        /// DTDs or load external resources.
        /// </summary>
        static ReportData GetGroupDateTime(Guid groupId)
        {
            var filePath = GetReportPath(groupId);//reportData
            try
            {
                if (!File.Exists(filePath))
                {
                    return CreateNewReportDate();
                }

                var ser = new XmlSerializer(typeof(ReportData));

                using (var srw = new StreamReader(filePath))
                {
                    var settings = new XmlReaderSettings();
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    using (var xmlReader = XmlReader.Create(srw, settings))
                    {
                        var data = (ReportData)ser.Deserialize(xmlReader);
                        return data;
                    }
                }
            }
            catch 
            {

            }
            return CreateNewReportDate();
        }

        /// <summary>
        /// MinValue is the "never scheduled" value that the weekly and monthly getters test for.
        /// </summary>
        private static ReportData CreateNewReportDate()
        {
            var data = new ReportData();
            data.DailyLastScheduledDate = DateTime.MinValue;
            data.WeeklyLastScheduledDate = DateTime.MinValue;
            data.MonthlyLastScheduledDate = DateTime.MinValue;
            return data;
        }
    }
}
