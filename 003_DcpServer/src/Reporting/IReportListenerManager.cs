/*
 * Declares the report kinds, the sink that delivers report text to a user group, and the
 * notification categories used only within this assembly.
 */
using System;

namespace DcpServer.Reporting
{
    /// <summary>
    /// A ReportType field that is never set holds 0, so it reads as ImmediatelyReport.
    /// </summary>
    public enum ReportType
    {
        ImmediatelyReport = 0x0,
        PeriodicallyReport = 0x1
    }

    public interface IReportListenerManager
    {
        /// <summary>
        /// The report arrives already rendered as a string and goes to the group named by its Guid.
        /// </summary>
        void Send(Guid groupId, string reportData, ReportType reportType);
    }

    /// <summary>
    /// None is -1, outside the 0–6 range of the real categories, so it cannot collide with them.
    /// </summary>
    internal enum NotificationTypes
    {
        /// <summary> system error occurred </summary> 
        IMD_System_Error = 0,
        /// <summary> no image was scanned</summary> 
        IMD_Consumable_Warning = 1,
        /// <summary> job was successful</summary> 
        IMD_Job_Success = 2,
        /// <summary> job was not successful</summary> 
        IMD_Job_Error = 3,
        /// <summary> absolute number of scanned pages is reported</summary>
        PRD_Scan_Pages = 4,
        /// <summary> current consumables status is reported</summary>
        PRD_Consumable_Status = 5,
        /// <summary> job acknowledge text is sent </summary> 
        PRD_Job_Result_Report = 6,
        /// <summary> invalid </summary>
        None = -1,
   }
}
