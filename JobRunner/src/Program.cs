/*
 * Entry point of the job runner that the scan server starts from its own folder. The first
 * argument names the job and the rest are /Name:value switches in any order:
 *   /ScannerCapability "/OutFile:<ini>" "/DS:<driver>" "/addr:<address>" asks the scan helper
 *   ProjectRunner.exe, found beside this program, to probe the device at the address through the
 *   driver; the helper writes the capability INI (with its [ScannerStatus] counters) to OutFile,
 *   which the server then reads.
 *   /SvJob /Sid:<scanner> /Jid:<job> /Tid:<ticket> "/DS:<driver>" "/addr:<address>" runs a
 *   published job.
 * The exit code is the helper's exit code for a probe, 0 for a finished job, and nonzero when the
 * arguments are not understood.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace JobRunner
{
    static class Program
    {
        /// <summary>
        /// The scan helper that talks to the device; it is looked up beside this program.
        /// </summary>
        private const string ScanProcessName = "ProjectRunner.exe";

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return 1;
            }

            Dictionary<string, string> switches = ParseSwitches(args);

            if (string.Equals(args[0], "/ScannerCapability", StringComparison.OrdinalIgnoreCase))
            {
                return GetScannerCapability(GetSwitch(switches, "OutFile"), GetSwitch(switches, "DS"), GetSwitch(switches, "addr"));
            }

            if (string.Equals(args[0], "/SvJob", StringComparison.OrdinalIgnoreCase))
            {
                // TODO: run the job Jid of the scanner Sid under the ticket Tid through the runner
                // library and report the end back to the server; this comes with the run-a-job
                // work. Until then the job is refused.
                Console.Error.WriteLine("JobRunner: /SvJob is not implemented yet.");
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// Collects the /Name:value arguments after the first one. The name ends at the first
        /// colon, so a value may hold colons of its own (a drive letter or an IPv6 address).
        /// Arguments of another form are skipped.
        /// </summary>
        private static Dictionary<string, string> ParseSwitches(string[] args)
        {
            Dictionary<string, string> switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i < args.Length; i++)
            {
                string arg = args[i].Trim();
                int colon = arg.IndexOf(':');
                if (arg.StartsWith("/") && colon > 1)
                {
                    switches[arg.Substring(1, colon - 1)] = arg.Substring(colon + 1);
                }
            }
            return switches;
        }

        private static string GetSwitch(Dictionary<string, string> switches, string name)
        {
            string value;
            return switches.TryGetValue(name, out value) ? value : string.Empty;
        }

        /// <summary>
        /// Runs the scan helper in its capability mode and waits for it. The helper writes the
        /// capability INI itself, so this returns its exit code.
        /// </summary>
        private static int GetScannerCapability(string outFile, string driverName, string address)
        {
            if (string.IsNullOrEmpty(outFile) || string.IsNullOrEmpty(driverName))
            {
                return 1;
            }

            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string scanProcessPath = Path.Combine(directory, ScanProcessName);
            string command = "/capability \"" + outFile + "\" \"" + driverName + "\" \"/address:" + address + "\"";

            using (Process p = Process.Start(scanProcessPath, command))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
