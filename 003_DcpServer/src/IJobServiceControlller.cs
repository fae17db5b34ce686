/*
 * The service-side controller handed to a job when it is executed; DocumentCaptureServiceManager
 * implements it.
 */
namespace DcpServer
{
    /// <summary>
    /// Controller of the service that runs jobs.
    /// </summary>
    public interface IJobServiceControlller
    {
    }
}
