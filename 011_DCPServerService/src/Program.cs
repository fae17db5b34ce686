/*
 * Entry point that hands one service instance to ServiceBase.Run, which runs it under the service
 * control manager.
 */
namespace DCPServerService
{
    using System.ServiceProcess;

    static class Program
    {
        static void Main()
        {
            ServiceBase[] servicesToRun;
            servicesToRun = new ServiceBase[] { new DCPServerService() };
            ServiceBase.Run(servicesToRun);
        }
    }

}
