/*
 * Works out the folders and files the capture program reads and writes: per-user data folders
 * under the application-data folder, a shared folder under Program Files, and files beside the
 * running executable or this assembly. The two per-user folders and the shared folder are worked
 * out on first use and cached in static fields, where an empty value means not yet set. The
 * per-user ones are also created on disk at that moment. Most file properties build on these
 * cached folders, so reading them can create directories as a side effect.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using DocumentCapture.Core;
using JobCore;

namespace DocumentCapture
{
    /// <summary>
    /// Document Caputer.exeが状況に応じて参照する特別なパスを提供します。
    /// </summary>
    public static class SpecialPath
    {
        /// <summary>
        /// デバイスリストファイルのパスを取得します。
        /// </summary>
        public static string DeviceListFile
        {
            get
            {
                // Reading this creates the data folder on first use, through
                // DocumentCaptureDataFolder.
                return Path.Combine(DocumentCaptureDataFolder, "AllMivolixDS.ini");
            }
        }

        /// <summary>
        /// Action Extensionディレクトリのパスを取得します。
        /// </summary>
        public static string ActionExtensionsDir
        {
            get
            {
                // Based on the executable's folder rather than this assembly's, so it follows
                // whichever program hosts the library.
                return Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath) + Path.DirectorySeparatorChar
                 + "Resources" + Path.DirectorySeparatorChar + "Applications" + Path.DirectorySeparatorChar + "Extensions";
            }
        }

        /// <summary>
        /// デバイスが使用するディレクトリパスを取得します。
        /// </summary>
        /// <param name="device">デバイス情報。</param>
        /// <returns>デバイスが使用するディレクトリパス。</returns>
        public static string GetDeviceDirectory(DeviceInfo device)
        {
            string deviceDir;
            if (device.ModelDependency)
            {
                // ModelId is written as four uppercase hexadecimal digits, so a model id of 418
                // gives the subfolder Model01A2. The folder is not created here.
                deviceDir = DocumentCaptureDataFolder + Path.DirectorySeparatorChar + "Model" + device.ModelId.ToString("X4", CultureInfo.InvariantCulture);
            }
            else
            {
                deviceDir = DocumentCaptureDataFolder;
            }
            return deviceDir;
        }

        private static string EventManagerProgramCommonDir
        {
            get
            {
                // Cached after the first call. Unlike the per-user folders, this one is only
                // worked out, never created.
                if(string.IsNullOrEmpty(programCommonDir))
                {
                    string dir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + Path.DirectorySeparatorChar + "Mivolix Software" + Path.DirectorySeparatorChar + "Common";
                    programCommonDir = dir;
                }
                return programCommonDir;
            }
        }

        /// <summary>
        /// Event Manager.exeのEventInfoフォルダへのパスを取得します。
        /// </summary>
        public static string EventInfoDir
        {
            get
            {
                // Neither this folder nor its parent is created here.
                return Path.Combine(EventManagerProgramCommonDir, "EventInfo");
            }
        }

        public static string AppInfoFolder
		{
			get
			{
                return Path.Combine(EventManagerProgramCommonDir, "AppInfo1");
			}
		}

        /// <summary>
        /// スキャナーケーパビリティファイル（ScannerCap.ini）のパスを取得します。
        /// </summary>
        public static string ScannerCapabilityFile
        {
            get
            {
                // Checked and created on every access, not cached.
                string directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Mivolix\Scan Assistant\";
                if(!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                return directory + @"\ScannerCap.ini";
            }
        }
        
        /// <summary>
        /// MonitorFolder.exeで使うプロジェクトアクション情報を保存するパスを取得します。
        /// </summary>
        public static string MonitorFolderProjectDir
        {
            get
            {
                string mfPath = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "MonitorFolder2");
                string path = Path.Combine(mfPath, "AppInfo1");
                // Created on every access if missing. MonitorFolderActionDir below only returns
                // its path.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                return path;
            }
        }

        /// <summary>
        /// MonitorFolder.exeで使うプロジェクトアクション情報を保存するパスを取得します。
        /// </summary>
        public static string MonitorFolderActionDir
        {
            get
            {
                string mfPath = Path.Combine(SpecialPath.DocumentCaptureDataFolder, "MonitorFolder2");
                return Path.Combine(mfPath, "actions");
            }
        }

        /// <summary>
        /// デバイス情報ファイルのパスを取得します。
        /// </summary>
        public static string DeviceInfoFile
        {
            get
            {
                return Path.Combine(DocumentCaptureDataFolder, "ScanModule.ini");
            }
        }

        /// <summary>
        /// EventManagerのカスタムイベント情報が記録されるファイルのパスを取得します。
        /// </summary>
        public static string EventMappingFile
        {
            get
            {
                // Reading this creates the event data folder on first use.
                return Path.Combine(EventManagerDataFolder, "MappingTable.ini");
            }
        }

        /// <summary>
        /// 対応環境情報ファイルのパスを取得します。
        /// </summary>
        public static string DevInfFile
        {
            get
            {
                // Found beside the executable, like ActionExtensionsDir.
                return Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "DEVINF.def");
            }
        }

        /// <summary>
        /// The scan server's temp folder under the common application data folder, the same one
        /// the service empties at start; the job runner keeps its per-process folders there.
        /// Created on first use, and a failed creation is ignored.
        /// </summary>
        public static string DcpsTempDir
        {
            get
            {
                if (string.IsNullOrEmpty(dcpsTempDir))
                {
                    // Spelled with the platform's separators: the saved files' paths reach native image readers.
                    dcpsTempDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "DCPS", "Temp") + Path.DirectorySeparatorChar;
                    try
                    {
                        if (!Directory.Exists(dcpsTempDir))
                        {
                            Directory.CreateDirectory(dcpsTempDir);
                        }
                    }
                    catch
                    {
                    }
                }
                return dcpsTempDir;
            }
        }

        /// <summary>
        /// The getters fill these once and never reset them, so a folder deleted later is not
        /// recreated by its getter.
        /// </summary>
        private static string programCommonDir = string.Empty;
        private static string documentCaptureDataFolder = string.Empty;
        private static string eventManagerDataFolder = string.Empty;
        private static string dcpsTempDir = string.Empty;

        /// <summary>
        /// DocumentCaptureで使われているフォルダーへのパスを取得します。
        /// </summary>
        public static string DocumentCaptureDataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(documentCaptureDataFolder))
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix");
                    path = Path.Combine(path, "Document Capture");
                    documentCaptureDataFolder = path;
                    // Directory creation happens only in this first-call branch. The cache is
                    // already filled before it runs, so if creation throws, later accesses return
                    // the path without trying again.
                    if (!Directory.Exists(documentCaptureDataFolder))
                    {
                        Directory.CreateDirectory(documentCaptureDataFolder);
                    }
                }
                return documentCaptureDataFolder;
            }
        }

        /// <summary>
        /// EventManagerDataFolderを取得します。
        /// </summary>
        public static string EventManagerDataFolder
        {
            get
            {
                if (string.IsNullOrEmpty(eventManagerDataFolder))
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Mivolix");
                    path = Path.Combine(path, "Event Manager");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    // Here the cache is filled only after the directory exists, so a failed
                    // creation leaves it empty and the next access tries again.
                    eventManagerDataFolder = path;
                }
                return eventManagerDataFolder;
            }
        }

        /// <summary>
        /// EventManagerが用いる設定ファイルのファイルパスを取得します。
        /// </summary>
        public static string EventSettingFile
        {
            get
            {
                return Path.Combine(SpecialPath.EventManagerDataFolder, "EventSetting.ini");
            }
        }

        /// <summary>
        /// Bitmap output needs no module and returns an empty string. Every other format maps to a
        /// module file name, and unknown values use the JPEG one. The folder is that of the
        /// executing assembly, which may differ from the executable folder used by
        /// ActionExtensionsDir and DevInfFile.
        /// </summary>
        public static string GeSavetFormatModulePath(SaveFormat format)
        {
			string fileModuleName;
            switch(format)
            {
                case SaveFormat.BMP:
					return string.Empty;
                case SaveFormat.JPEG:
					fileModuleName = "epjpg.dll";
					break;
                case SaveFormat.MultiTiff:
					fileModuleName = "Epmtf.dll";
					break;
                case SaveFormat.PDF:
					fileModuleName = "eppdf.dll";
					break;
                case SaveFormat.TIFF:
					fileModuleName = "eptif.dll";
					break;
                default:
					fileModuleName = "epjpg.dll";
                    break;
            }

			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileModuleName);
        }
    }
}
