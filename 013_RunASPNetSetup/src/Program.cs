/*
 * Runs the server setup for the site named by the first argument (the IIS default site when there
 * is none). The IIS version found in the registry chooses the steps, in the order ServerInstallUtil
 * describes them: IIS 7 and later get the web server features, the framework registration and the
 * app pool; IIS 6 gets the optional components, the framework registration, its web service
 * extension and the site's script maps. Both then run the deploy script and grant write access on
 * the data folder. Without IIS nothing runs and the exit code is 1. Every step writes to Logger;
 * a step whose tool is missing is logged as failed and the next step runs.
 */
using System;
using System.IO;

namespace RunASPNetSetup
{
    internal class Program
    {
        static int Main(string[] args)
        {
            string siteName = (args.Length > 0) ? args[0] : "Default Web Site";
            Version iisVer = ServerInstallUtil.GetIISVersion();
            Logger.Write("IIS version " + iisVer);

            if (iisVer >= new Version(7, 0))
            {
                RunStep(ServerInstallUtil.InstallWebServerFor2K8);
                RunStep(ServerInstallUtil.RegisterIIS);
                RunStep(() => ServerInstallUtil.SetAppPool(siteName));
            }
            else if (iisVer >= new Version(6, 0))
            {
                RunStep(ServerInstallUtil.RunIISConfigOn2k3);
                RunStep(ServerInstallUtil.RegisterIIS);
                RunStep(ServerInstallUtil.SetRestrictionList);
                RunStep(() => ServerInstallUtil.SetupSiteInfo(siteName));
            }
            else
            {
                return 1;
            }
            RunStep(ServerInstallUtil.InstallSite);
            RunStep(ServerInstallUtil.SetAclForDCPSData);
            return 0;
        }

        /// <summary>
        /// Runs one setup step. An exception that the step itself lets through, such as a missing
        /// system tool, is logged and does not stop the steps after it.
        /// </summary>
        private static void RunStep(Action step)
        {
            try
            {
                step();
            }
            catch (Exception e)
            {
                Logger.Write("Step failed. " + e.Message);
            }
        }
    }

    /// <summary>
    /// The setup log: each line, with its time, goes to the console and to RunASPNetSetup.log in
    /// the temp folder. A null line, which a tool's output stream gives at its end, is skipped.
    /// Tool output arrives on several threads, so writes are serialized.
    /// </summary>
    internal static class Logger
    {
        private static readonly object sync = new object();

        public static void Write(string message)
        {
            if (message == null)
            {
                return;
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + message;
            lock (sync)
            {
                Console.WriteLine(line);
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "RunASPNetSetup.log"), line + Environment.NewLine);
            }
        }
    }
}
