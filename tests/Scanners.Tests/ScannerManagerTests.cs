/*
 * The scanner job through the running service (stubs/start.sh): IScannerManager registers scanners
 * (Create, address and driver, Connect = JobRunner.exe /ScannerCapability through the scan helper
 * stand-in, Save), finds, reads the status of and removes them; then Save's validation faults.
 * Every test removes the scanners it made (Remove passes over one that was never saved).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using DcpServer;
using Xunit;

namespace Scanners.Tests
{
    public class ScannerManagerTests : IDisposable
    {
        /// <summary>
        /// A client for the ScannerManager service at DCPS_URL, or at the local default address
        /// when that variable is unset.
        /// </summary>
        private readonly IScannerManager scanners = new ChannelFactory<IScannerManager>(new BasicHttpBinding(),
            new EndpointAddress((Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/") + "ScannerManager")).CreateChannel();
        /// <summary>
        /// Every scanner that went through Connect, saved or not, so Dispose can remove them all.
        /// </summary>
        private readonly List<ScannerInfo> made = new List<ScannerInfo>();

        private ScannerInfo Connect(string address, string driver)
        {
            ScannerInfo scanner = scanners.Create();
            scanner.Address = address;
            scanner.DriverName = driver;
            // Connect returns the scanner with the probe's results filled in, and that copy
            // replaces the local one.
            scanner = scanners.Connect(scanner);
            made.Add(scanner);
            return scanner;
        }

        private ScannerInfo Register(string address, string driver)
        {
            ScannerInfo scanner = Connect(address, driver);
            // Only Save makes the scanner count and writes its scanner.xml.
            scanners.Save(scanner);
            return scanner;
        }

        private static string ScannerFile(Guid id)
        {
            // Each saved scanner has its own folder, named by its id, under the common application
            // data folder.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "DCPS", "Scanners", id.ToString(), "scanner.xml");
        }

        public void Dispose()
        {
            foreach (ScannerInfo scanner in made)
            {
                scanners.Remove(scanner);
            }
        }

        [Fact]
        public void RegisterFindAndRemoveScanners()
        {
            string[] drivers = scanners.GetInstalledDriver();
            int count = scanners.GetScannerCount();
            ScannerInfo a = Register("127.0.0.211", drivers[0]);
            ScannerInfo b = Register("127.0.0.212", drivers[1]);

            // Each device answers the probe for its own model: a duplex feeder, and a flatbed only.
            Assert.True(a.Capbility.DuplexSupported);
            Assert.False(b.Capbility.HasAdf);
            Assert.True(b.Capbility.HasDocumentTable);
            // The two registrations raise the count by one each.
            Assert.Equal(count + 2, scanners.GetScannerCount());
            Assert.True(File.Exists(ScannerFile(a.Id)) && File.Exists(ScannerFile(b.Id)));

            Assert.Equal(a.Name, scanners.GetScannerById(a.Id).Name);
            Assert.Equal(b.Id, scanners.GetScannerByAddress("127.0.0.212").Id);
            // The first address matches no scanner; the lookup returns the scanner of the address
            // that does.
            Assert.Equal(a.Id, scanners.GetScannerByAddressList(new string[] { "192.0.2.1", "127.0.0.211" }).Id);

            // A saved scanner's probe records the device's counters.
            scanners.Connect(a);
            // Status values are strings keyed by counter name.
            Dictionary<string, string> status = scanners.GetScannerStatus(a.Id);
            Assert.Equal("100000", status["ConsumableLimit1"]);
            Assert.True(int.Parse(status["ADFScanCount"]) >= 0);

            // Removing b deletes its entry, its scanner.xml and its place in the count.
            scanners.Remove(b);
            Assert.Null(scanners.GetScannerById(b.Id));
            Assert.False(File.Exists(ScannerFile(b.Id)));
            Assert.Equal(count + 1, scanners.GetScannerCount());
        }

        [Fact]
        public void SaveRefusesAnAddressOrNameInUse()
        {
            string driver = scanners.GetInstalledDriver()[0];
            ScannerInfo a = Register("127.0.0.221", driver);

            ScannerInfo sameAddress = Connect("127.0.0.221", driver);
            // The fault code's name tells which rule failed; here a already holds the address.
            Assert.Equal("SameNameIP", Assert.Throws<FaultException>(() => scanners.Save(sameAddress)).Code.Name);

            ScannerInfo sameName = Connect("127.0.0.222", driver);
            sameName.Name = a.Name;
            Assert.Equal("SameNameItem", Assert.Throws<FaultException>(() => scanners.Save(sameName)).Code.Name);
            // The refused scanner was never saved, so the address finds none and an empty id comes
            // back instead.
            Assert.Equal(Guid.Empty, scanners.GetScannerByAddress("127.0.0.222").Id);
        }

        [Fact]
        public void SaveRefusesAMissingFieldAndConnectAnUnansweredProbe()
        {
            string driver = scanners.GetInstalledDriver()[0];
            int count = scanners.GetScannerCount();

            ScannerInfo noName = Connect("127.0.0.231", driver);
            noName.Name = "";
            ScannerInfo noAddress = Connect("127.0.0.232", driver);
            noAddress.Address = "";
            ScannerInfo noDriver = Connect("127.0.0.233", driver);
            noDriver.DriverName = null;

            ScannerInfo noCapability = Connect("127.0.0.234", driver);
            noCapability.Capbility = null;

            // A driver no device answers for fails the probe.
            ScannerInfo unknown = scanners.Create();
            unknown.Address = "127.0.0.235";
            unknown.DriverName = "Unknown DS-1";
            // The failed probe surfaces as a fault with this message, and this scanner never
            // enters made.
            Assert.Equal("Scanner connection failed.", Assert.Throws<FaultException>(() => scanners.Connect(unknown)).Message);

            foreach (ScannerInfo scanner in new ScannerInfo[] { noName, noAddress, noDriver, noCapability })
            {
                // Each missing field gives a typed fault whose detail is 1.
                Assert.Equal(1, Assert.Throws<FaultException<int>>(() => scanners.Save(scanner)).Detail);
            }
            // None of the refused scanners was counted.
            Assert.Equal(count, scanners.GetScannerCount());
        }
    }
}
