/*
 * Per-group record of the last daily, weekly and monthly report times, serialized to XML.
 */
namespace DCPServerService.Reporting
{
    using System;
    using System.Xml.Serialization;

    [XmlRoot("DCPSReportData")]
    public class ReportData
    {
        public DateTime DailyLastScheduledDate;
        public DateTime WeeklyLastScheduledDate;
        public DateTime MonthlyLastScheduledDate;
    }
}
