/*
 * Keeps the in-memory list of scanner records, loaded at construction from one scanner.xml per
 * stored scanner ID, and copies every Save and Remove to the per-scanner data store. Connect runs
 * the JobRunner.exe helper found beside the assembly, which writes a capability INI file. It
 * checks that file against the chosen driver, attaches the capability and records usage counters
 * from the same file. Save then checks required fields and that address and name are unique before
 * storing. Lookups by address first match registered IP literals and then resolve registered host
 * names through DNS. The index, ID, save and remove paths lock on the list itself.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Text;
using System.Reflection;
using System.Diagnostics;
using System.ServiceModel;
using System.Collections.Generic;
using System.Runtime.Serialization;
using DcpServer.Properties;
using DcpsInstallerUtililty;

namespace DcpServer
{
    /// <summary>
    /// ScannerManager class.
    /// </summary>
    internal class ScannerManagerImpl
    {
        #region Paramater

        /// <summary>
        /// Fixed set of driver names exposed through InstalledDrivers; nothing in this class adds
        /// to it or removes from it.
        /// </summary>
        private List<string> drivers = new List<string>() { "MIVOLIX DS-5500/6500/7500", "MIVOLIX DS-50000/60000/70000" };
        /// <summary>
        /// The in-memory scanner list. Save writes to the data store and then changes it, Remove
        /// changes it and then writes the change, both under lock(scanners), and the lookups
        /// return these same instances, not copies.
        /// </summary>
        private List<ScannerInfo> scanners = new List<ScannerInfo>();
        /// <summary>
        /// Counter for the default names made by Create. It starts at 1 on every construction and
        /// does not take the loaded scanners' names into account.
        /// </summary>
        private int index = 1;

        /// <summary>
        /// Maximum length that WriteScannerInfo keeps for Name and LocationDescription; longer
        /// values are cut to their first 1024 characters before saving.
        /// </summary>
        private const int MaxStringLength = 1024;

        /// <summary>
        /// Status file name.
        /// </summary>
        private const string StatusFileName = "ScannerStatus.xml";

        #endregion

        #region Property

        /// <summary>
        /// Gets the number of scanners in the list.
        /// </summary>
        public int ScannerCount
        {
            get
            {
                return scanners.Count;
            }
        }

        /// <summary>
        /// Gets the list of installed drivers.
        /// </summary>
        public string[] InstalledDrivers
        {
            get
            {
                // Returns a new array on each call, so a caller cannot change the driver list
                // through it.
                return drivers.ToArray();
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ScannerManager class.
        /// </summary>
        public ScannerManagerImpl()
        {
            // initialize scanner information.
            IDataStreamManager dsm = ScannerDataStoreManager.GetDataStreamManager();
            // Each stored ID is loaded on its own, so an unreadable or malformed scanner.xml drops
            // only that scanner and the rest still load.
            foreach (Guid id in dsm.ScannerIDs)
            {
                try
                {
                    ReadScannerInfo(dsm, id);
                }
                catch
                {
                    // suppress unexpected exceptions.
                }
            }
        }

        private void ReadScannerInfo(IDataStreamManager sdm, Guid scannerId)
        {
            // Deserializes the scanner.xml data contract from the scanner's store and appends it
            // without checking for a duplicate Id. Any read or parse error propagates to the
            // constructor's catch.
            using (StreamReader sr = sdm.GetReadbleStream(scannerId, "scanner.xml"))
            {
                DataContractSerializer serializer = new DataContractSerializer(typeof(ScannerInfo));
                XmlTextReader reader = new XmlTextReader(sr);
                scanners.Add((ScannerInfo)serializer.ReadObject(reader));
            }
        }

        #endregion

        /// <summary>
        /// Gets a scanner with the index specified.
        /// </summary> 
        /// <param name="index">The index in a scanner list.</param>
        /// <returns>A scanner of the index.
        /// null if a scanner is not found.</returns>
        internal ScannerInfo GetScanner(int index)
        {
            // Any index outside 0..Count-1, negative ones included, gives null instead of
            // throwing; for example, index 3 on a list of three scanners returns null.
            lock (scanners)
            {
                if ((index >= 0) && (index < scanners.Count))
                {
                    return scanners[index];
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a scanner with the GUID specified.
        /// </summary>
        /// <param name="scannerId">The GUID of a scanner.</param>
        /// <returns>A scanner of the id.
        /// null if a scanner is not found.</returns>
        internal ScannerInfo GetScanner(Guid scannerId)
        {
            lock (scanners)
            {
                // Linear search in list order; the first record with a matching Id is returned.
                for (int i = 0; i < this.ScannerCount; ++i)
                {
                    if (this.scanners[i].Id == scannerId)
                    {
                        return scanners[i];
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets scanner status.
        /// </summary>
        /// <param name="scannerId">The scanner identifier.</param>
        /// <returns>Returns scanner status.</returns>
        internal Dictionary<String, String> GetScannerStatus(Guid scannerId)
        {
            // Any failure, such as a missing status file or unreadable XML, falls through to an
            // empty dictionary, so callers cannot tell a missing record from a read error.
            try
            {
                IDataStreamManager sdm = ScannerDataStoreManager.GetDataStreamManager();
                using (StreamReader sr = sdm.GetReadbleStream(scannerId, StatusFileName))
                {
                    DataContractSerializer stSerializer = new DataContractSerializer(typeof(ScannerStatus));
                    XmlTextReader tr = new XmlTextReader(sr);
                    ScannerStatus status = (ScannerStatus)stSerializer.ReadObject(tr);

                    Dictionary<String, String> contents = new Dictionary<string, string>();
                    // Counters are written with ToString(), so a counter the helper did not report
                    // shows up as the string -1.
                    contents["ADFScanCount"] = status.ADFScanCount.ToString();
                    contents["ConsumableCount1"] = status.ConsumableCount1.ToString();
                    contents["ConsumableLimit1"] = status.ConsumableLimit1.ToString();
                    contents["FlatbedScanCount"] = status.FlatbedScanCount.ToString();
                    // The round-trip "o" format keeps the full UTC value and its kind, so
                    // DateTime.Parse with DateTimeStyles.RoundtripKind restores it exactly.
                    contents["UpdateDateUtc"] = status.UpdateDateUtc.ToString("o");
                    return contents;
                }
            }
            catch
            {
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Updates the status record for the scanner.
        /// </summary>
        /// <param name="scannerId">The guid of the scanner.</param>
        /// <param name="status">The scanner status.</param>
        internal void UpdateStatusRecord(Guid scannerId, ScannerStatus status)
        {
            // -1 is what ScannerStatus gives a counter missing from the helper's output. A record
            // is written only if at least one of the two scan counts was reported; otherwise the
            // old status file stays.
            if ((status.ADFScanCount != -1) || (status.FlatbedScanCount != -1))
            {
                try
                {
                    // The status file lives in the scanner's folder. While that folder does not
                    // exist, for example for a scanner that was connected but never saved, nothing
                    // is written.
                    if (Directory.Exists(ScannerDataStoreManager.GetScannerFolder(scannerId)) == false)
                    {
                        return;
                    }

                    IDataStreamManager sdm = ScannerDataStoreManager.GetDataStreamManager();
                    // Replaces the existing status file. Write errors go only to the debug output
                    // and never reach the caller.
                    using (StreamWriter sw = sdm.GetWritableStream(scannerId, StatusFileName, System.Text.Encoding.UTF8))
                    {
                        DataContractSerializer stSerializer = new DataContractSerializer(typeof(ScannerStatus));

                        XmlTextWriter tr = new XmlTextWriter(sw);
                        tr.Formatting = Formatting.Indented;
                        stSerializer.WriteObject(tr, status);
                    }
                }
                catch (Exception e)
                {
                    Debug.WriteLine(e);
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("Invalid Status Record");
            }
        }
        #region Create/Remove

        /// <summary>
        /// Creates a new ScannerInfo instance.
        /// </summary>
        /// <returns>The new ScannerInfo instance.</returns>
        internal ScannerInfo Create()
        {
            // Makes a record with a fresh ID that is neither added to the list nor stored; Save
            // does both later. Its Address is empty, so Save rejects it until an address is set.
            ScannerInfo scannerInfo = new ScannerInfo(Guid.NewGuid());
            // Names run scanner1, scanner2 and so on. A name that repeats a loaded scanner's name
            // is rejected by Save's duplicate-name check.
            scannerInfo.Name = "scanner" + index;
            index++;
            scannerInfo.Address = "";

            return scannerInfo;
        }

        /// <summary>
        /// 指定したスキャナ情報を削除します。
        /// </summary>
        /// <param name="scannerInfo">Information to delete a scanner.</param>
        internal void Remove(ScannerInfo scannerInfo)
        {
            // A null argument, like an Id that is not in the list, makes this a no-op.
            if (scannerInfo == null)
            {
                return;
            }

            lock (scanners)
            {
                for (int i = 0; i < this.ScannerCount; ++i)
                {
                    if (this.scanners[i].Id == scannerInfo.Id)
                    {
                        // A locked scanner is refused with a fault before anything changes, so
                        // neither the list nor the store is touched.
                        if (ServiceUtility.IsScannerLocked(scannerInfo.Id))
                        {
                            throw new FaultException<DcpsServiceError>(
                                new DcpsServiceError(
                                    Resources.Error_ScannerInUse,
                                    ReasonCodeTypeConstants.Error));
                        }

                        // The list entry is removed before DeleteStore runs, so an exception from
                        // DeleteStore propagates with the entry already gone from memory.
                        this.scanners.RemoveAt(i);

                        IDataStreamManager sdm = ScannerDataStoreManager.GetDataStreamManager();
                        sdm.DeleteStore(scannerInfo.Id);

                        return;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Connects to the scanner specified.
        /// </summary>
        /// <param name="scannerInfo">The scanner to connect to.</param>
        /// <returns>The ScannerInfo instance with its capability.</returns>
        internal ScannerInfo Connect(ScannerInfo scannerInfo)
        {
            // The helper program is looked up in the folder of the executing assembly.
            string curPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string cmd = Path.Combine(curPath, "JobRunner.exe");
            // Temporary result path that is unique per scanner ID; any file left there by an
            // earlier run has already been deleted.
            string resultFile = CreateResultFileName(scannerInfo);
            // A host name is resolved here so the helper receives an IP address; if resolution
            // fails, the host name is passed unchanged.
            string addr = ResolveAddress(scannerInfo);

            // Each switch value is quoted by QuoteArgument, so a driver name or path with spaces
            // reaches the helper as one argument: /ScannerCapability "/OutFile:..." "/DS:..."
            // "/addr:...".
            string param = "/ScannerCapability " +
                    QuoteArgument("/OutFile:" + resultFile) + " " +
                    QuoteArgument("/DS:" + scannerInfo.DriverName) + " " +
                    QuoteArgument("/addr:" + addr) + " ";

            try
            {
                using (Process proc = Process.Start(cmd, param))
                {
                    // wait at most 30 seconds
                    if (proc.WaitForExit(30 * 1000))
                    {
                        // A nonzero exit code counts as failure. If the helper is still running
                        // after 30 seconds, no exit code is checked and only the presence of the
                        // result file decides.
                        if (proc.ExitCode != 0)
                        {
                            throw new FaultException(new FaultReason("Scanner connection failed."));
                        }
                    }

                    // Even after a zero exit code, a missing result file counts as a failed
                    // connection.
                    if (!File.Exists(resultFile))
                    {
                        throw new FaultException(new FaultReason("Scanner connection failed."));
                    }

                    DocumentCapture.Core.ScannerCapability capbility = new DocumentCapture.Core.ScannerCapability(resultFile, scannerInfo.DriverName);
                    System.Diagnostics.Debug.WriteLine("EpProductName : " + capbility.EpProductName);
                    // The product name the scanner reports must match the selected driver;
                    // otherwise a fault is thrown and scannerInfo keeps its previous capability.
                    if (!IsDriverCorrect(scannerInfo, capbility.EpProductName))
                    {
                        System.Diagnostics.Debug.WriteLine("Not valid");
                        throw new FaultException(new FaultReason("Not valid driver"));
                    }
                    System.Diagnostics.Debug.WriteLine("valid");

                    // The capability and the usage counters both come from the same INI file,
                    // which the finally block deletes only after this point.
                    scannerInfo.Capbility = new ScannerCapability(capbility);
                    UpdateStatusRecord(scannerInfo.Id, new ScannerStatus(resultFile));

                    // Returns the instance it was given, now carrying the capability; it is not
                    // saved or added to the list here.
                    return scannerInfo;
                }

            }
            finally
            {
                // Runs on success and on every fault, so the temporary INI file does not outlive
                // the call.
                if (File.Exists(resultFile))
                {
                    File.Delete(resultFile);
                }
            }
        }

        /// <summary>
        /// Wraps the value in double quotes using Windows command-line escaping. Backslashes are
        /// counted and copied literally unless a quote or the closing quote follows them.
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append('"');
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (c == '"')
                {
                    // Backslashes before an embedded quote are doubled and one more escapes the
                    // quote: a\"b, which has one backslash, becomes a\\\"b.
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    // Backslashes before any other character are literal and are copied unchanged,
                    // so C:\T keeps its single backslash.
                    sb.Append('\\', backslashes);
                }

                sb.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so that they do not escape the closing quote: C:\T\
            // becomes "C:\T\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        /// <summary>
        /// Strips DS- from the reported name and looks for the remainder inside the chosen driver
        /// name, case-sensitively. For example, DS-1234 becomes 1234 and matches any driver name
        /// containing 1234. A null or empty product name never matches.
        /// </summary>
        private bool IsDriverCorrect(ScannerInfo scannerInfo, string productName)
        {
            if (string.IsNullOrEmpty(productName))
            {
                return false;
            }

            productName = productName.Replace("DS-", string.Empty).Trim();
            return (scannerInfo.DriverName.IndexOf(productName) >= 0);
        }

        private static string ResolveAddress(ScannerInfo scannerInfo)
        {
            string addr = scannerInfo.Address;
            // Only addresses that do not parse as IP addresses are resolved; an IP literal or an
            // empty address is returned as it is.
            if (IsHostName(scannerInfo))
            {
                try
                {
                    IPHostEntry hostInfo = Dns.GetHostEntry(scannerInfo.Address);
                    foreach (IPAddress ip in hostInfo.AddressList)
                    {
                        // Each pass overwrites addr, so the last address DNS returns is used. An
                        // empty address list or a failed lookup keeps the original host name.
                        addr = ip.ToString();
                    }
                }
                catch
                {
                }
            }

            return addr;
        }

        private static string CreateResultFileName(ScannerInfo scannerInfo)
        {
            // create one
            string baseFolder = ScannerDataStoreManager.GetScannerBaseFolder();
            baseFolder = Path.Combine(baseFolder, "Temp");

            if (!Directory.Exists(baseFolder))
            {
                Directory.CreateDirectory(baseFolder);
            }

            // The file name is the scanner Guid in its default hyphenated form followed directly
            // by scannerCap.ini, under Temp in the scanner base folder, so each scanner gets its
            // own file.
            string result = Path.Combine(baseFolder, scannerInfo.Id + "scannerCap.ini");
            if (File.Exists(result))
            {
                try
                {
                    // A stale file that cannot be deleted stays in place, and the path is still
                    // returned.
                    File.Delete(result);
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// Saves scanner information.
        /// </summary>
        /// <param name="scannerInfo">Scanner information to save.</param>
        internal void Save(ScannerInfo scannerInfo)
        {
            // The lock is held across validation and the write, so two concurrent saves cannot
            // both pass the uniqueness checks with the same address or name.
            lock (scanners)
            {
                // Validation runs before any change, so a rejected record leaves both the list and
                // the store untouched.
                ValidateScannerInfo(scannerInfo);

                for (int i = 0; i < this.ScannerCount; ++i)
                {
                    // An existing Id is replaced by the given instance, not merged, so the stored
                    // record becomes exactly what the caller passed.
                    if (scannerInfo.Id == scanners[i].Id)
                    {
                        WriteScannerInfo(scannerInfo);
                        scanners[i] = scannerInfo;
                        return;
                    }
                }

                // An unknown Id is appended; this is how records made by Create and filled in by
                // Connect enter the list.
                WriteScannerInfo(scannerInfo);
                scanners.Add(scannerInfo);
            }
        }

        private void ValidateScannerInfo(ScannerInfo scannerInfo)
        {
            // Address, name, driver name and capability are all required, and a missing one of any
            // of them raises the same error number.
            if (string.IsNullOrEmpty(scannerInfo.Address))
            {
                throw new FaultException<int>((int)DcpsErrorNo.ScannerNameNotDefined);
            }

            if (string.IsNullOrEmpty(scannerInfo.Name))
            {
                throw new FaultException<int>((int)DcpsErrorNo.ScannerNameNotDefined);
            }

            if (string.IsNullOrEmpty(scannerInfo.DriverName))
            {
                throw new FaultException<int>((int)DcpsErrorNo.ScannerNameNotDefined);
            }

            // Create never sets a capability, so a new record cannot be saved until Connect has
            // attached one.
            if(scannerInfo.Capbility == null)
            {
                throw new FaultException<int>((int)DcpsErrorNo.ScannerNameNotDefined);
            }

            // Resolves a host-name address once before the loop. For an IP literal the list is
            // empty, and only the exact string matches below apply.
            List<string> al = GetAddressList(scannerInfo);

            foreach (ScannerInfo item in scanners)
            {
                // All conflict checks skip the record's own Id, so saving an unchanged scanner
                // again passes. Address and name comparisons are exact and case-sensitive.
                if (item.Address == scannerInfo.Address && item.Id != scannerInfo.Id)
                {
                    throw new FaultException(new FaultReason("Specified address is in use. please specify another address."), new FaultCode("SameNameIP"));
                }

                if (item.Name == scannerInfo.Name && item.Id != scannerInfo.Id)
                {
                    throw new FaultException(new FaultReason("Specified address is in use. please specify another address."), new FaultCode("SameNameItem"));
                }

                if (item.Id != scannerInfo.Id)
                {
                    if (al.Contains(item.Address))
                    {
                        throw new FaultException(new FaultReason("Specified address is in use. please specify another address."), new FaultCode("SameNameIP"));
                    }
                }
            }
        }

        /// <summary>
        /// IP literals give an empty list, and host names give every address DNS returns. A failed
        /// lookup also gives an empty list, and the resolved-address check then finds no conflict.
        /// </summary>
        private static List<string> GetAddressList(ScannerInfo scannerInfo)
        {
            List<string> al = new List<string>();

            IPAddress ipAddress;
            if (!IPAddress.TryParse(scannerInfo.Address, out ipAddress))
            {
                try
                {
                    IPHostEntry hostEntry = Dns.GetHostEntry(scannerInfo.Address);
                    foreach (IPAddress ip in hostEntry.AddressList)
                    {
                        al.Add(ip.ToString());
                    }
                }
                catch
                {
                }
            }

            return al;
        }

        private static void WriteScannerInfo(ScannerInfo scannerInfo)
        {
            try
            {
                // Truncation changes the given instance, which Save then puts in the list,
                // so memory and disk hold the same shortened values.
                if (!string.IsNullOrEmpty(scannerInfo.LocationDescription) && scannerInfo.LocationDescription.Length > MaxStringLength)
                {
                    scannerInfo.LocationDescription = scannerInfo.LocationDescription.Substring(0, MaxStringLength);
                }

                if (!string.IsNullOrEmpty(scannerInfo.Name) && scannerInfo.Name.Length > MaxStringLength)
                {
                    scannerInfo.Name = scannerInfo.Name.Substring(0, MaxStringLength);
                }

                IDataStreamManager sdm = ScannerDataStoreManager.GetDataStreamManager();
                // Replaces the scanner's scanner.xml. Any failure, serialization included, is
                // passed on to Save before the list is changed.
                using (StreamWriter sw = sdm.GetWritableStream(scannerInfo.Id, "scanner.xml", System.Text.Encoding.UTF8))
                {
                    DataContractSerializer serializer = new DataContractSerializer(typeof(ScannerInfo));

                    XmlTextWriter tr = new XmlTextWriter(sw);
                    tr.Formatting = Formatting.Indented;
                    serializer.WriteObject(tr, scannerInfo);
                }
            }
            catch
            {
                // pass failures on to the caller.
                throw;
            }
        }

        private ScannerInfo FindScannerFromIP(IPAddress targetAddress)
        {
            lock (scanners)
            {
                foreach (ScannerInfo info in scanners)
                {
                    IPAddress ret;
                    // Parsed addresses are compared as IPAddress values, so the same address written
                    // two ways, such as ::1 and 0:0:0:0:0:0:0:1, still matches. Entries holding host
                    // names are skipped.
                    if (IPAddress.TryParse(info.Address, out ret))
                    {
                        if (ret.Equals(targetAddress))
                        {
                            return info;
                        }
                    }
                }
            }
            return null;
        }

        private ScannerInfo FindScannerByScannerHostName(IPAddress targetAddress)
        {
            foreach (ScannerInfo info in scanners)
            {
                // Each host-name entry is resolved with its own DNS lookup on every call. A failed
                // lookup skips that entry, and the first match in list order is returned.
                if (IsHostName(info))
                {
                    try
                    {
                        IPHostEntry infHostEntry = Dns.GetHostEntry(info.Address);
                        foreach (IPAddress addr in infHostEntry.AddressList)
                        {
                            if (targetAddress.Equals(addr))
                            {
                                return info;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        private static bool IsHostName(ScannerInfo scannerInfo)
        {
            // An empty address is treated as neither a host name nor an IP; anything that does not
            // parse as an IP address counts as a host name.
            if (string.IsNullOrEmpty(scannerInfo.Address))
            {
                return false;
            }

            IPAddress ret;
            return !IPAddress.TryParse(scannerInfo.Address, out ret);

        }

        private ScannerInfo FindScannerFromHostName(IPAddress targetAddress)
        {
            // The reverse lookup of the target runs lazily, at most once, and only if some entry
            // holds a host name.
            string curHostName = string.Empty;

            foreach (ScannerInfo info in scanners)
            {
                IPAddress ret;
                if (!IPAddress.TryParse(info.Address, out ret))
                {
                    // The reverse lookup below is not wrapped in a try, so a failed lookup throws
                    // out of this method.
                    if (string.IsNullOrEmpty(curHostName))
                    {
                        // Look up target host.
                        IPHostEntry hostEntry = Dns.GetHostEntry(targetAddress);
                        curHostName = hostEntry.HostName;
                    }

                    // The names are compared as exact strings, so a short registered name does not
                    // match a fully qualified name from the reverse lookup.
                    if (info.Address == curHostName)
                    {
                        return info;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets a scanner with the specified address.
        /// </summary>
        /// <param name="address">An address of a scanner to find.</param>
        /// <returns>A scanner with the specified address.</returns>
        internal ScannerInfo GetScanner(string address)
        {
            // A null address throws here; surrounding whitespace is ignored.
            address = address.Trim();

            IPAddress addr;
            // Only IP literals are looked up; a host-name argument goes straight to the not-found
            // result.
            if (IPAddress.TryParse(address, out addr))
            {
                ScannerInfo scanner = FindScannerFromIP(addr);
                if (scanner != null)
                {
                    Debug.WriteLine("si is " + scanner);
                    return scanner;
                }

                try
                {
                    // Logs that the IP list had no match before falling back to resolving the
                    // registered host names.
                    DCPSLogger.WriteLine("Cannot resolve IP from IP list." + addr.ToString());
                    if (scanner != null)
                    {
                        return scanner;
                    }
                    else
                    {
                        DCPSLogger.WriteLine("Cannot resolve IP from host list." + addr.ToString());
                    }
                }
                catch
                {
                    // suppress unexpected exceptions.
                }

                // Resolves each registered host name and compares its addresses with addr.
                scanner = FindScannerByScannerHostName(addr);
                // If this also fails, the method returns a record whose Id is Guid.Empty instead
                // of null, so callers must test the Id.
                if (scanner != null)
                {
                    return scanner;
                }
            }

            // notfound
            return new ScannerInfo(Guid.Empty);
        }

        /// <summary>
        /// Gets a scanner with the specified address list.
        /// </summary>
        /// <param name="addresses">Addresses of a scanner to find.</param>
        /// <returns>A scanner with the specified address.</returns>
        internal ScannerInfo GetScanner(string[] addresses)
        {
            /// IPv6 resolving or legacy IP find with.
            foreach (string item in addresses)
            {
                // A null element throws here. Entries that are not IP literals are ignored in both
                // passes.
                string address = item.Trim();

                IPAddress addr;
                if (IPAddress.TryParse(address, out addr))  // only IPv4 IPv6
                {
                    ScannerInfo scanner = FindScannerFromIP(addr);
                    if (scanner != null)
                    {
                        Debug.WriteLine("si is " + scanner);
                        return scanner;
                    }
                }
            }

            DCPSLogger.WriteLine("Cannot resolve ID from IP list.");
            /// IPv6 resolving or legacy IP find with.
            foreach (string item in addresses)
            {
                string address = item.Trim();

                IPAddress addr;
                if (IPAddress.TryParse(address, out addr))  // only IPv4 IPv6
                {
                    // cannot resolve IP address from IP list. research from ip to host and compare host name with host registered by server.
                    try
                    {
                        // The second pass resolves all host-name scanners again for each candidate
                        // address; if nothing matches, a Guid.Empty record is returned, as in the
                        // single-address lookup.
                        ScannerInfo scanner = FindScannerByScannerHostName(addr);
                        if (scanner != null)
                        {
                            return scanner;
                        }
                    }
                    catch
                    {
                        // suppress unexpected exceptions.
                    }
                }
            }

            // notfound
            return new ScannerInfo(Guid.Empty);
        }
    }
}
