/*
 * Maps each scanner GUID to a folder under a configurable base directory and hands out readers and
 * writers for named data files there, plus a Logs subfolder holding one scanner.log per scanner.
 * All state is static: the base folder and an optional replacement IDataStreamManager are set
 * through static setters, and every instance sees them, including the new instance that each
 * factory call returns. EndLog renames scanner.log with a timestamp once it grows past the
 * LogRotationSize app setting, then deletes .log files older than LogExpirationDays.
 * GroupDataStoreManager keeps group settings as one GUID-named XML file per group in a fixed
 * folder under CommonApplicationData.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using DocumentCapture;
using System.Diagnostics;
using System.Configuration;

namespace DcpServer
{
    /// <summary>
    /// This class has IDataStreamManager that can read/write text
    /// data and log data. 
    /// </summary>
    public class ScannerDataStoreManager : IDataStreamManager, IScannerLogManager
    {
        /// <summary>
        /// IDataStreamManager object.
        /// </summary>
        private static IDataStreamManager dataStore = null;

        /// <summary>
        /// Scanner directory
        /// </summary>
        private static string scannerDir = "";

        /// <summary>
        /// Protected, so callers get instances through the static factories; an instance holds no
        /// fields of its own.
        /// </summary>
        protected ScannerDataStoreManager()
        {

        }

        /// <summary>
        /// Set data store manager
        /// </summary>
        /// <param name="dataStoreManager"></param>
        public static void SetDataStoreManager(IDataStreamManager dataStoreManager)
        {
            dataStore = dataStoreManager;
        }

        /// <summary>
        /// Get data store object
        /// </summary>
        /// <returns></returns>
        public static IDataStreamManager GetDataStreamManager()
        {
            // Returns the manager passed to SetDataStoreManager if there is one; otherwise it
            // returns a new ScannerDataStoreManager on each call, and since all state is static
            // every such instance behaves the same. Passing null to SetDataStoreManager brings
            // back the default.
            if (dataStore != null)
            {
                return dataStore;
            }

            return new ScannerDataStoreManager();
        }

        /// <summary>
        /// Get log stream
        /// </summary>
        /// <returns></returns>
        public static IScannerLogManager GetLogStreamManager()
        {
            // Always returns a new instance and never the injected manager.
            return new ScannerDataStoreManager();
        }

        /// <summary>
        /// Get Writable stream 
        /// </summary>
        /// <param name="scannerId"></param>
        /// <param name="streamId"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public StreamWriter GetWritableStream(Guid scannerId, string streamId, Encoding encoding)
        {
            // Creates the scanner folder if it is missing, and does nothing if it already exists.
            // streamId is combined as a relative file name, and the writer opens with append
            // false, so an existing file is truncated and rewritten.
            string dirPath = GetScannerFolder(scannerId);
            Directory.CreateDirectory(dirPath);
            dirPath = Path.Combine(dirPath, streamId);         
            Debug.WriteLine("Scanner Write:" + dirPath);
            return new StreamWriter(dirPath, false, encoding);
        }

        /// <summary>
        /// Delete store
        /// </summary>
        /// <param name="scannerId"></param>
        public void DeleteStore(Guid scannerId)
        {
            string dirPath = GetScannerFolder(scannerId);
            ServiceUtility.DeleteDirectory(dirPath);
        }

        /// <summary>
        /// Get Readable stream
        /// </summary>
        /// <param name="scannerId"></param>
        /// <param name="streamId"></param>
        /// <returns></returns>
        public StreamReader GetReadbleStream(Guid scannerId, string streamId)
        {
            string scannerFolder = GetScannerFolder(scannerId);
            Directory.CreateDirectory(scannerFolder);
            string path = Path.Combine(scannerFolder, streamId);
            if (!File.Exists(path))
            {
                // Creates an empty file on first read, so the reader below never fails for a
                // missing stream and just returns no content; Close releases the handle that
                // File.Create opened.
                File.Create(path).Close();
            }

            // Encoding.Default applies only when the file has no byte order mark; a UTF-8 or
            // UTF-16 mark overrides it.
            return new StreamReader(path, Encoding.Default, true);
        }

        /// <summary>
        /// Get Log Stream
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        public Stream GetLogStream(Guid scannerId)
        {
            string logPath = GetLogFilePath(scannerId);
            // File.Open with only a mode opens the file read/write with no sharing and the
            // position at the start. A caller that wants to append must seek to the end, and the
            // file stays locked until the stream is disposed.
            return File.Open(logPath, FileMode.OpenOrCreate);
        }

        /// <summary>
        /// Get Log File Path
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        internal static string GetLogFilePath(Guid scannerId)
        {
            // Also creates the Logs folder, so every call has a side effect; the result is the
            // scanner folder, then Logs, then scanner.log.
            string logDir = GetScannerFolder(scannerId);
            logDir = Path.Combine(logDir, "Logs");
            if (!Directory.Exists(logDir))
            {
                Directory.CreateDirectory(logDir);
            }

            logDir = Path.Combine(logDir, "scanner.log");
            return logDir;
        }

        /// <summary>
        /// Process before log 
        /// </summary>
        /// <param name="scannerId"></param>
        public void BeginLog(Guid scannerId)
        {
        }

        /// <summary>
        /// Process after log
        /// </summary>
        /// <param name="scannerId"></param>
        public void EndLog(Guid scannerId)
        {
            // Any failure is swallowed and the log is left as it is: a missing or non-numeric
            // LogRotationSize, a missing log file, or an existing archive name.
            try
            {
                int logLimitSize = Int32.Parse(ConfigurationManager.AppSettings["LogRotationSize"]);
                string  logPath = GetLogFilePath(scannerId);
                FileInfo fi = new FileInfo(logPath);
                // Rotates only when the log is strictly larger than the limit: with
                // LogRotationSize 1048576, a 1048577-byte log is moved and a 1048576-byte log
                // stays.
                if (fi.Length > logLimitSize)
                {
                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(logPath);
                    DateTime dt = DateTime.Now;
                    // The archive name is scanner plus a yyyyMMddHHmmss stamp plus .log in the
                    // same folder, so it still matches the *.log pattern used for expiry. Two
                    // rotations within the same second produce the same name, and File.Move then
                    // throws.
                    string archiveLogFile = Path.Combine(Path.GetDirectoryName(logPath), filenameWithoutExtension + dt.ToString("yyyyMMddHHmmss") + ".log");
                    File.Move(logPath, archiveLogFile);
                    DCPSLogger.WriteLine("LogRotation for scanner log: " + scannerId.ToString());
                    // Expiry runs only after a rotation, not on every EndLog.
                    DeleteOldLogFile(logPath);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Delete expired log files
        /// </summary>
        /// <param name="file"></param>
        private static void DeleteOldLogFile(string file)
        {
            // A missing or non-numeric LogExpirationDays throws here, and EndLog's catch absorbs
            // it.
            int logExpireDays = Int32.Parse(ConfigurationManager.AppSettings["LogExpirationDays"]);
            string logDir = Path.GetDirectoryName(file);
            string[] logFiles = Directory.GetFiles(logDir, "*.log");
            foreach (string  logfile in logFiles)
            {
                FileInfo fi = new FileInfo (logfile);
                // TimeSpan.Days truncates. With LogExpirationDays 30, a file last written 30 days
                // and 23 hours ago gives 30, which is not greater, so it is kept; at 31 whole days
                // it is deleted.
                if ((DateTime.UtcNow - fi.LastWriteTimeUtc).Days > logExpireDays)
                {
                    File.Delete(logfile);
                    DCPSLogger.WriteLine("Expired log file: " + Path.GetFileName (logfile) + " is deleted.");
                }
            }
        }

        /// <summary>
        /// Get Default Scanner Base Folder
        /// </summary>
        /// <returns></returns>
        internal static string GetScannerBaseFolder()
        {
            return Path.Combine (System.Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData), 
                                    @"Mivolix\DCPS\Scanners");
        }

        /// <summary>
        /// Scanners folder
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        public static string GetScannerFolder(Guid scannerId)
        {
            //If not set scannerDir, return it under default folder            
            if ( !string.IsNullOrEmpty (scannerDir ))
            {
                // A non-empty value set through SetScannerBaseFolder replaces the default base;
                // null or an empty string falls back to the default.
                return Path.Combine (scannerDir, scannerId.ToString() );
            }
            else            
            {
                return Path.Combine(GetScannerBaseFolder(), scannerId.ToString());
            }   
        }

        /// <summary>
        /// Set Scanner Data Store Base Folder
        /// </summary>
        /// <param name="dir"></param>
        public static void SetScannerBaseFolder (string dir)
        {
            scannerDir = dir;
        }

        /// <summary>
        /// Return Job Settings Directory
        /// </summary>
        /// <param name="scannerId"></param>
        /// <returns></returns>
        internal static string GetJobSettingsDirectory(Guid scannerId)
        {
            // Creates the AppInfo1 subfolder if needed and returns its path.
            string jobSettingDir = Path.Combine(GetScannerFolder(scannerId), "AppInfo1");
            if (!Directory.Exists(jobSettingDir))
            {
                Directory.CreateDirectory(jobSettingDir);
            }
         
            return jobSettingDir;
        }

        #region IScannerLogManager Members

        /// <summary>
        /// Get Scanner IDs
        /// </summary>
        public IEnumerable<Guid> ScannerIDs
        {
            get 
            {
                // An iterator, so the folder is scanned again on each enumeration. An absent base
                // folder yields nothing, and subfolders whose names do not parse as GUIDs are
                // skipped.
                string dir = string.IsNullOrEmpty(scannerDir) ? GetScannerBaseFolder() : scannerDir;
                if (Directory.Exists(dir))
                {                                        
                    foreach (string subDir in Directory.GetDirectories(dir))
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(subDir);
                        Guid scannerId = new Guid();
                        if (Guid.TryParse(dirInfo.Name, out scannerId))
                        {
                            yield return scannerId;
                        }
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Manager for Group settings
    /// </summary>
    internal class GroupDataStoreManager
    {
        /// <summary>
        /// Get writable stream
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public StreamWriter GetWritableStream(Guid groupId)
        {
            // Creates the groups folder if needed and overwrites the group's .xml file as UTF-8.
            string dirPath = GetDataFolder();
            Directory.CreateDirectory(dirPath);
            dirPath = Path.Combine(dirPath, groupId.ToString()+".xml");
            return new StreamWriter(dirPath, false, Encoding.UTF8);
        }

        /// <summary>
        /// Get group data folder
        /// </summary>
        /// <returns></returns>
        public static string GetDataFolder()
        {
            // A fixed path under CommonApplicationData; unlike the scanner base folder, there is
            // no setter for it.
            return Path.Combine(Environment.GetFolderPath (Environment.SpecialFolder.CommonApplicationData),
                                @"Mivolix\DCPS\Groups");            
        }

        /// <summary>
        /// Get Readable stream
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        public StreamReader GetReadbleStream(Guid groupId)
        {
            string dirPath = GetDataFolder();
            Directory.CreateDirectory(dirPath);
            // Unlike the scanner reader, no empty file is created here, so a missing group file
            // makes the StreamReader constructor throw FileNotFoundException.
            return new StreamReader(Path.Combine(dirPath, groupId.ToString()+".xml"), Encoding.UTF8);
        }
      
        /// <summary>
        /// Delete stream
        /// </summary>
        /// <param name="groupId"></param>
        internal void DeleteStream(Guid groupId)
        {
            // Removes both the group's XML file and a subfolder with the same name, if either
            // exists. Any failure is swallowed, so a partial delete is not reported.
            try
            {
                string path = GetDataFolder();
                path = Path.Combine(path, groupId.ToString() + ".xml");
                if (File.Exists(path))
                {
                    File.Delete(path);
                }

                path = Path.Combine(GetDataFolder(), groupId.ToString());
                if (Directory.Exists(path))
                {
                    ServiceUtility.DeleteDirectory(path);
                }
            }
            catch
            {
            }
        }

        public IEnumerable<Guid> GroupIDs
        {
            get 
            {
                // Lists GUIDs taken from *.xml file names in the groups folder, freshly on each
                // enumeration. Files whose names are not GUIDs are skipped, and an absent folder
                // yields nothing.
                string dir = GetDataFolder();
                if (Directory.Exists(dir))
                {
                    foreach (string filePath in Directory.GetFiles(dir, "*.xml"))
                    {
                        string filename = Path.GetFileNameWithoutExtension(filePath);
                        Guid groupId = new Guid();
                        if (Guid.TryParse(filename, out groupId))
                        {
                            yield return groupId;
                        }
                    }
                }
            }
        }
    }
}
