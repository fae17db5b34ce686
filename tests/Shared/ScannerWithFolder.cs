/*
 * Shared by the job-run tests (linked into each project): a scanner registered through the running
 * service (Create, Connect through JobRunner.exe and the scanner stand-in, Save) at a test's own
 * address, with one folder destination writing into a temp folder. DCPS_URL names the service's
 * address, DCPS_SCAN_INPUT the stand-in's input folder, as for the service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using DcpServer;
using Xunit;

namespace Service.Tests
{
    public class ScannerWithFolder : IDisposable
    {
        public static readonly string Input = Environment.GetEnvironmentVariable("DCPS_SCAN_INPUT");
        private static readonly string BaseAddress = Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/";

        public readonly IScannerManager Scanners = Open<IScannerManager>("ScannerManager");
        public readonly IJobManager Jobs = Open<IJobManager>("JobManager");
        public readonly string Output;
        public readonly ScannerInfo Scanner;
        public readonly Guid FolderType;
        public readonly Guid Folder;

        public ScannerWithFolder(string address, string name, string destinationName)
        {
            Assert.False(string.IsNullOrEmpty(Input), "DCPS_SCAN_INPUT names the stand-in's input folder, as for the service");
            Directory.CreateDirectory(Input);
            Output = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N"));
            Scanners.Remove(Scanners.GetScannerByAddress(address));
            ScannerInfo s = Scanners.Create();
            s.Name = name;
            s.Address = address;
            s.DriverName = Scanners.GetInstalledDriver()[0];
            Scanner = Scanners.Connect(s);
            Scanners.Save(Scanner);

            FolderType = Jobs.GetDestinationTypes().Single(t => t.Name == "Folder").TypeId;
            Dictionary<string, string> setting = Jobs.CreateDestinationSetting(Scanner.Id, FolderType);
            Folder = new Guid(setting["Id"]);
            setting["Name"] = destinationName;
            setting["TargetFolder"] = Output;
            Jobs.SaveDestinationSettings(Scanner.Id, FolderType, Folder, setting);
        }

        public static T Open<T>(string name)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(BaseAddress + name)).CreateChannel();
        }

        public void Dispose()
        {
            Scanners.Remove(Scanners.GetScannerById(Scanner.Id));
            if (Directory.Exists(Output))
            {
                Directory.Delete(Output, true);
            }
        }
    }
}
