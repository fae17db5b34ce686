/*
 * Entry point of the job runner that the scan server starts from its own folder. The first
 * argument names the job and the rest are /Name:value switches in any order:
 *   /ScannerCapability "/OutFile:<ini>" "/DS:<driver>" "/addr:<address>" asks the scan helper
 *   ProjectRunner.exe, found beside this program, to probe the device at the address through the
 *   driver; the helper writes the capability INI (with its [ScannerStatus] counters) to OutFile,
 *   which the server then reads.
 *   /SvJob /Sid:<scanner> /Jid:<job> /Tid:<ticket> "/DS:<driver>" "/addr:<address>" runs a
 *   published job: the job the server saved for the scanner is scanned through the helper, saved
 *   and handed to its destination by the runner library (DocumentCaptureCore.JobRunnerImpl). The
 *   end of the scan goes back to the server over its IPC JobConnector, and the end of the job as a
 *   log entry through its IDocumentCaptureService (the client endpoint in JobRunner.exe.config).
 * The exit code is the helper's exit code for a probe, 0 for a job that ended well, 2 for one that
 * failed (its error is in the log entry), and 1 when the arguments are not understood.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.ServiceModel;
using DcpServer;
using DocumentCapture.Core;
using DocumentCaptureCore;
using JobCore;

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

            Guid scannerId, jobId, ticketId;
            if (string.Equals(args[0], "/SvJob", StringComparison.OrdinalIgnoreCase) && Guid.TryParse(GetSwitch(switches, "Sid"), out scannerId) &&
                Guid.TryParse(GetSwitch(switches, "Jid"), out jobId) && Guid.TryParse(GetSwitch(switches, "Tid"), out ticketId))
            {
                return RunJob(scannerId, jobId, ticketId, GetSwitch(switches, "DS"), GetSwitch(switches, "addr"));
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
        /// Runs the job saved for the scanner (its .plg in the scanner's AppInfo1 folder) through the
        /// runner, silently, in a storage under the service's temp folder; a file name in use gets a
        /// counter. The server hears of the end of the scan, then gets the job's end entry: the
        /// pages, the files handed to the destination, the destination and the scanner's counters,
        /// or the error that stopped the job.
        /// </summary>
        private static int RunJob(Guid scannerId, Guid jobId, Guid ticketId, string driverName, string address)
        {
            ChannelServices.RegisterChannel(new IpcClientChannel(), false);
            IJobConnector connector = (IJobConnector)Activator.GetObject(typeof(IJobConnector), "ipc://" + JobConnector.ChannleName + "/" + typeof(JobConnector).Name);
            string jobFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\DCPS\Scanners", scannerId.ToString(), "AppInfo1", jobId.ToString() + ".plg");
            string error = string.Empty;
            Guid actionUid = Guid.Empty;
            DeviceRunner.ScanStatus status = new DeviceRunner.ScanStatus();
            try
            {
                if (!File.Exists(jobFile))
                {
                    throw new FileNotFoundException("No such job on this scanner.", jobFile);
                }
                ProjectInfo project = new ProjectInfo(jobFile, false);
                actionUid = project.Action.Uid;
                DeviceInfo device = new DeviceInfo { Uid = scannerId, DriverInfo = new DriverProperty(driverName, 0, 0), Address = address };
                using (ProjectStorage storage = new ProjectStorage(project))
                {
                    status = storage.ScanStatus;
                    ProjectResultCode code = JobRunnerImpl.RunProject(IntPtr.Zero, device, project, null, () => FileNameCreationMode.Counter, true, storage,
                        (sender, e) => connector.OnScanFinished(scannerId, ticketId));
                    if (code != ProjectResultCode.Success && code != ProjectResultCode.ErrorIgnoreConfirmation)
                    {
                        error = code.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }

            DCPSEventLogEntry entry = new DCPSEventLogEntry(error.Length == 0 ? DcpEventLogEntryType.Information : DcpEventLogEntryType.Error, "Scanner",
                (int)(error.Length == 0 ? JobEventQualifies.EndSuccess : JobEventQualifies.EndError), address, scannerId, jobId, ticketId, error);
            entry.SetProperty("ScanPages", status.ScanPageCount.ToString());
            entry.SetProperty("OutFileCount", status.OutFileCount.ToString());
            for (int i = 0; i < status.OutFileCount; i++)
            {
                entry.SetProperty("OutFile" + i.ToString(), status.GetOutFileName(i));
            }
            entry.SetProperty("ActionUid", actionUid.ToString());
            entry.SetProperty("Error", error);
            // A counter the helper did not report (-1) is left out, so the scanner keeps its last one.
            SetCount(entry, "ADFScanCount", status.ADFScanCount);
            SetCount(entry, "FlatbedScanCount", status.FlatbedScanCount);
            SetCount(entry, "ConsumableCount1", status.ConsumableCount1);
            SetCount(entry, "ConsumableLimit1", status.ConsumableLimit1);

            new ChannelFactory<IDocumentCaptureService>("DocumentCaptureService").CreateChannel().WriteLogEntry(entry, false);
            return error.Length == 0 ? 0 : 2;
        }

        private static void SetCount(DCPSEventLogEntry entry, string name, int count)
        {
            if (count >= 0)
            {
                entry.SetProperty(name, count.ToString());
            }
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
