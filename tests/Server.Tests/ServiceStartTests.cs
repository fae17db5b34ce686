/*
 * The service start job, through the running service (started by mono-service with
 * DCPServerService.exe.config): each of the four hosts answers a WCF client on 127.0.0.1:8731
 * (DCPS_URL names another address); and start and stop of a second copy of the service on another
 * port: the start empties the temp folder and opens the hosts, the stop closes them.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using DcpServer;
using Xunit;

namespace Server.Tests
{
    public class ServiceStartTests
    {
        private static readonly string BaseAddress = Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/";

        /// <summary>
        /// Builds a BasicHttpBinding channel to base plus name; the optional base address lets the
        /// second copy on port 8732 be reached with the same helper.
        /// </summary>
        private static T Open<T>(string name, string baseAddress = null)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress((baseAddress ?? BaseAddress) + name)).CreateChannel();
        }

        [Fact]
        public void FourHostsAnswer()
        {
            IScannerManager scanners = Open<IScannerManager>("ScannerManager");
            // Requires exactly two installed drivers, while the scanner and group counts only need
            // the calls to return a non-negative number.
            Assert.Equal(2, scanners.GetInstalledDriver().Length);
            Assert.True(scanners.GetScannerCount() >= 0);

            Assert.Equal("running", Open<IDocumentCaptureService>("DocumentCaptureService").GetServiceStatus()["ServiceStatus"]);
            Assert.NotNull(Open<IJobManager>("JobManager").GetDestinationTypes());
            Assert.True(Open<IScannerUserGroupManager>("UserGroupManager").GetGroupCount() >= 0);
        }
    
        [Fact]
        public void StartEmptiesTheTempFolderAndStopClosesTheHosts()
        {
            // Walks five folders up from the test output folder to reach the folder whose bin
            // holds the built service; only top-level files are copied below.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
            string copy = Path.Combine(Path.GetTempPath(), "dcps-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(copy);
            foreach (string file in Directory.GetFiles(Path.Combine(root, "bin")))
            {
                File.Copy(file, Path.Combine(copy, Path.GetFileName(file)));
            }
            string config = Path.Combine(copy, "DCPServerService.exe.config");
            // Moving the copy to port 8732 keeps it from clashing with the service already on
            // 8731; the answers check below uses the same port.
            File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1:8731", "127.0.0.1:8732"));
            string temp = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "DCPS", "Temp");
            Directory.CreateDirectory(temp);
            string left = Path.Combine(temp, "left-by-an-earlier-run.txt");
            File.WriteAllText(left, "x");

            // With -l, mono-service writes the process id into the lock file that the finally
            // block reads; the wait covers only this launch, so readiness is found by polling.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "-l:" + Path.Combine(copy, "lock") + " " + Path.Combine(copy, "DCPServerService.exe"));
            start.UseShellExecute = false;
            start.WorkingDirectory = copy;
            start.EnvironmentVariables["TMPDIR"] = copy;
            Process.Start(start).WaitForExit();
            // A CommunicationException counts as no answer, so a host not yet open or already
            // closed yields false; other exceptions propagate and fail the test.
            Func<bool> answers = () =>
            {
                try { return Open<IDocumentCaptureService>("DocumentCaptureService", "http://127.0.0.1:8732/DcpServer/").GetServiceStatus() != null; }
                catch (CommunicationException) { return false; }
            };
            try
            {
                Assert.True(Poll(answers));
                // Checked only after the host answers, so the temp folder has been emptied before
                // the assertion runs.
                Assert.False(File.Exists(left));
            }
            finally
            {
                // Runs even when an assertion failed, so the copy is stopped; Trim drops the line
                // end after the id.
                Process.Start("kill", File.ReadAllText(Path.Combine(copy, "lock")).Trim()).WaitForExit();
            }
            Assert.True(Poll(() => !answers()));
            Directory.Delete(copy, true);
        }

        private static bool Poll(Func<bool> done)
        {
            // Sleep sits in the iterator, so it follows each failed check: 60 checks about one
            // second apart, up to roughly a minute.
            for (int i = 0; i < 60; i++, Thread.Sleep(1000))
            {
                if (done())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
