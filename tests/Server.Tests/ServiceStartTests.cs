/*
 * The service start job, through the running service (started by mono-service with
 * DCPServerService.exe.config): each of the four hosts answers a WCF client on 127.0.0.1:8731
 * (DCPS_URL names another address).
 */
using System;
using System.ServiceModel;
using DcpServer;
using Xunit;

namespace Server.Tests
{
    public class ServiceStartTests
    {
        private static readonly string BaseAddress = Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/";

        private static T Open<T>(string name)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(BaseAddress + name)).CreateChannel();
        }

        [Fact]
        public void FourHostsAnswer()
        {
            IScannerManager scanners = Open<IScannerManager>("ScannerManager");
            Assert.Equal(2, scanners.GetInstalledDriver().Length);
            Assert.True(scanners.GetScannerCount() >= 0);

            Assert.Equal("running", Open<IDocumentCaptureService>("DocumentCaptureService").GetServiceStatus()["ServiceStatus"]);
            Assert.NotNull(Open<IJobManager>("JobManager").GetDestinationTypes());
            Assert.True(Open<IScannerUserGroupManager>("UserGroupManager").GetGroupCount() >= 0);
        }
    }
}
