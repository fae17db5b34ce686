/*
 * Implements the scanner management contract by forwarding each call to the ScannerManager held by
 * the manager singleton. The four lookup methods map onto GetScanner overloads, chosen by argument
 * type: an Int32 index, a Guid id, one address string or an address array. Create, Connect, Save
 * and Remove pass ScannerInfo objects straight through. GetScannerCount pairs with the index
 * lookup so clients can enumerate scanners.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace DcpServer
{
    public class ScannerManagerService : IScannerManager
    {
        #region IScannerManager Members
        public string[] GetInstalledDriver()
        {
            return DocumentCaptureServiceManager.Instance.ScannerManager.InstalledDrivers;
        }

        public ScannerInfo GetScanner(Int32 index)
        {
            // Overload resolution picks the index form because the argument is an Int32.
            return DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(index);
        }

        public ScannerInfo GetScannerById(Guid scannerId)
        {
            return DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(scannerId);
        }

        public ScannerInfo GetScannerByAddress(string address)
        {
            return DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(address);
        }

        public ScannerInfo GetScannerByAddressList(string[] addresses)
        {
            // Picks the string-array overload, which returns a single ScannerInfo for the whole
            // list of addresses.
            return DocumentCaptureServiceManager.Instance.ScannerManager.GetScanner(addresses);
        }

        public Dictionary<string,string> GetScannerStatus(Guid scannerId)
        {
            return DocumentCaptureServiceManager.Instance.ScannerManager.GetScannerStatus(scannerId);
        }

        public ScannerInfo Create()
        {
            return DocumentCaptureServiceManager.Instance.ScannerManager.Create();
        }

        public void Remove(ScannerInfo scannerInfo)
        {
            DocumentCaptureServiceManager.Instance.ScannerManager.Remove(scannerInfo);
        }

        public int GetScannerCount()
        {
            return DocumentCaptureServiceManager.Instance.ScannerManager.ScannerCount;
        }

        public ScannerInfo Connect(ScannerInfo scannerInfo)
        {
            // This trace is compiled only into DEBUG builds.
            System.Diagnostics.Debug.WriteLine("Connect scanner");
            // The ScannerInfo returned by Connect is the manager's result, which may differ from
            // the object passed in.
            return DocumentCaptureServiceManager.Instance.ScannerManager.Connect(scannerInfo);
        }

        public void Save(ScannerInfo scannerInfo)
        {
            DocumentCaptureServiceManager.Instance.ScannerManager.Save(scannerInfo);
        }
        #endregion

    }
}
