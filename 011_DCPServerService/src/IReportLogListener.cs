/*
 * Defines the Send contract through which finished report groups reach listeners.
 */
namespace DCPServerService
{
    public enum ReportTimeWindow
    {
        Infinite,
        None,
    }

    public interface IReportLogListener
    {
        void Send(object data);
    }
}
