/*
 * Saves and restores the top-level files of a web application's App_Data folder during an upgrade,
 * chosen by a single /backup or /restore argument. Both paths find the data folder the same way:
 * they read a site/application pair from a parameters file, pick an IIS lookup by the registry's
 * IIS version, and append App_Data. The files are then copied between that folder and a fixed
 * folder under the temp path. Every failure is a plain Exception whose message is one of the
 * constants, and Main compares these messages to choose between a silent exit, a confirmation
 * prompt and an information dialog.
 */
using System;
using System.Management;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using Microsoft.Web.Administration;
using System.Xml;
using System.Windows.Forms;
using BackupAndRecoverySDF.Properties;
using System.Linq;

namespace BackupAndRecoverySDF
{
    class Program
    {
        /// <summary>
        /// These messages act as error codes: methods throw them and callers compare
        /// Exception.Message against the same constants, so every throw and every check must use
        /// the constant rather than a copied literal.
        /// </summary>
        private const string ERROR_INVARID_DEPLOY_PARAMETERS = "Error: Invarid deploy parameters";
        private const string ERROR_TEMP_FOLDER_DOES_NOT_EXIST = "Error: Temp folder does not exist";
        private const string ERROR_IIS_VERSION_NOT_SUPPORTED = "Error: IIS version not supported";
        private const string ERROR_IIS_REGISTRY_CANNOT_OPEN = "Error: IIS registry cannnot open";
        private const string ERROR_SPECIFIED_SITE_DOES_NOT_EXIST = "Error: Specified site does not exist";
        private const string ERROR_SPECIFIED_APPLICATION_DOES_NOT_EXIST = "Error: Specified application does not exist";
        private const string ERROR_DATABASE_FOLDER_DOES_NOT_EXIST = "Error: Detabase folder does not exist";
        private const string ERROR_DATABASE_FILES_DO_NOT_EXIST = "Error: Database files do not exist";
        private const string ERROR_WEB_ADMINISTRATION_DLL_FAILED = "Error: Web administration DLL failed";
        private const string ERROR_WMI_FAILED = "Error: WMI failed";

        /// <summary>
        /// The backup run and the later restore run find each other only through this folder under
        /// Path.GetTempPath, so both runs must see the same temp path.
        /// </summary>
        private const string DCPS_TEMP_FOLDER_NAME = "Mivolix_DCPS_Temp";


        //************************************************************************************
        #region Main

        static int Main(string[] args)
        {

            // Any other argument list, including none, does nothing and exits with 0.
            if ((args.Length == 1) && (args[0] == "/backup"))
            {
                try
                {
                    DoBackupDatabaseFiles();                
                }
                catch (Exception e)
                {
                    // These cases mean there is nothing to save, such as a missing parameters file
                    // or an empty App_Data, so the upgrade goes on silently.
                    if ((e.Message == ERROR_INVARID_DEPLOY_PARAMETERS)
                      || (e.Message == ERROR_SPECIFIED_SITE_DOES_NOT_EXIST)
                      || (e.Message == ERROR_SPECIFIED_APPLICATION_DOES_NOT_EXIST)
                      || (e.Message == ERROR_DATABASE_FILES_DO_NOT_EXIST))
                    {
                        return 0;
                    }

                    // Any other failure, including a missing App_Data folder or an IIS lookup
                    // error, asks the user; OK falls through to exit code 0, and Cancel returns 1,
                    // the only non-zero code here.
                    DialogResult ret = ShowCleanInstallConfirmationDialog();
                    if (ret != DialogResult.OK)
                    {
                        return 1;
                    }
                }
            }
            else if ((args.Length == 1) && (args[0] == "/restore"))
            {
                try
                {
                    DoRestoreDatabaseFiles();
                }
                catch (Exception e)
                {
                    // A missing or empty temp folder means no backup was taken, so nothing is
                    // reported.
                    if ((e.Message == ERROR_TEMP_FOLDER_DOES_NOT_EXIST)
                      || (e.Message == ERROR_DATABASE_FILES_DO_NOT_EXIST))
                    {
                        return 0;
                    }

                    // Other restore failures, such as a site that can no longer be found or a
                    // failed copy, only inform the user, and the exit code stays 0.
                    ShowDatabaseFileInitializedInformationDialog();
                }
            }

            return 0;
        }

        static private DialogResult ShowCleanInstallConfirmationDialog() {

            return MessageBox.Show(Resources.CleanInstallConfirmationMessage
                                  , Resources.ApplicationName
                                  , MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
        }

        static private void ShowDatabaseFileInitializedInformationDialog() {
            MessageBox.Show(Resources.DatabaseFileInitializedMessage
                           , Resources.ApplicationName
                           , MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        #endregion

        //************************************************************************************
        #region Backup and Restore

        private static void DoBackupDatabaseFiles()
        {
            // The data folder is resolved before the temp folder is emptied, so an earlier backup
            // survives when the installation cannot be found.
            string databaseFolderPath = GetDatabaseFolderPath();
            string tempFolderPath = GetTempFolderPath(true);

            CopyFiles(databaseFolderPath, tempFolderPath);
        }

        private static bool DoRestoreDatabaseFiles() {
            
            string databaseFolderPath = GetDatabaseFolderPath();
            // Passing false makes a missing backup raise ERROR_TEMP_FOLDER_DOES_NOT_EXIST instead
            // of creating an empty folder.
            string tempFolderPath = GetTempFolderPath(false);
            
            CopyFiles(tempFolderPath, databaseFolderPath);
           
            // The backup is removed only after every file was copied back, so if CopyFiles throws,
            // the temp folder remains. Errors while deleting are ignored, so a restore that has
            // finished copying never turns into a failure.
            try {
                   DeleteFolder(tempFolderPath);
            } catch{}

            return true;
        }

        private static void DeleteFolder(string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                Directory.Delete(folderPath, true);
            }
        }

        private static void CopyFiles(string sourceFolderPath, string destinationFolderPath)
        {
            // Only files directly in the source are copied, not subfolders; an empty source raises
            // ERROR_DATABASE_FILES_DO_NOT_EXIST, which both branches of Main treat as nothing to
            // do.
            if (Directory.GetFiles(sourceFolderPath).Length > 0)
            {
                foreach (string path in Directory.GetFiles(sourceFolderPath))
                {
                    string fileName = Path.GetFileName(path);
                    // Same-named files are overwritten, files only in the destination are kept,
                    // and the destination folder must already exist.
                    System.IO.File.Copy(path, Path.Combine(destinationFolderPath, fileName), true);
                }
            }
            else
            {
                throw new Exception(ERROR_DATABASE_FILES_DO_NOT_EXIST);
            }
        }

        private static string GetDatabaseFolderPath()
        {
            string siteName;
            string applicationName;

            // Any failure here becomes ERROR_INVARID_DEPLOY_PARAMETERS. For example, a missing
            // parameters file gives an empty string, Split('/') yields one element, and
            // GetApplicationName throws on index 1.
            try
            {
                siteName = GetSiteName();
                applicationName = GetApplicationName();
            }
            catch
            {
                throw new Exception(ERROR_INVARID_DEPLOY_PARAMETERS);
            }

            string installedPath = GetDCPSInstalledPath(siteName, applicationName);

            // The installedPath sometimes contains environment variables such as "%SystemDrive%" and it need to be expanded.
            installedPath = Environment.ExpandEnvironmentVariables(installedPath);

            // A missing App_Data raises an error that Main does not treat as silent during backup,
            // so the user is prompted.
            string dataBasePath = Path.Combine(installedPath, "App_Data");
            if (!Directory.Exists(dataBasePath))
            {
                throw new Exception(ERROR_DATABASE_FOLDER_DOES_NOT_EXIST);
            }

            return dataBasePath;
        }

        private static string GetTempFolderPath(bool makeEmpty)
        {
            string tempFolderPath = Path.Combine(Path.GetTempPath(), DCPS_TEMP_FOLDER_NAME);

            // Only backup empties the folder. Delete and create errors are swallowed, and the
            // existence check below decides the outcome, so if the delete fails while the folder
            // remains, older files stay beside the new copies.
            if (makeEmpty)
            {
                try
                {
                    DeleteFolder(tempFolderPath);
                    Directory.CreateDirectory(tempFolderPath);
                }
                catch
                {
                }
            }

            if (!Directory.Exists(tempFolderPath))
            {
                throw new Exception(ERROR_TEMP_FOLDER_DOES_NOT_EXIST);
            }

            return tempFolderPath;
        }

        #endregion

        //************************************************************************************
        #region Parameters

        private static string GetSiteName()
        {
            // For "SiteA/AppB", element 0 is "SiteA"; an empty value gives an empty site name
            // rather than an error.
            string[] parameters = GetParametersFileValue().Split('/');
            return parameters[0];
        }

        private static string GetApplicationName()
        {
            // Only element 1 is taken, so "SiteA/AppB/Sub" yields "AppB"; a value without '/'
            // throws IndexOutOfRangeException, which the caller maps to the deploy-parameters
            // error.
            string[] parameters = GetParametersFileValue().Split('/');
            return parameters[1];
        }

        private static string GetParametersFileValue()
        {
            string fileName = "Archive.SetParameters.xml";
            // The file sits two folders above the executable: for C:\Setup\bin\tool.exe,
            // GetDirectoryName gives C:\Setup\bin and then C:\Setup.
            string filePath = Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)), fileName);

            if (File.Exists(filePath))
            {
                using (FileStream sr = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    xmlDocument.Load(sr);
                    XmlNodeList setParameterNodeList = xmlDocument.GetElementsByTagName("setParameter");
                    for (int i = 0; i < setParameterNodeList.Count; i++)
                    {
                        for (int j = 0; j < setParameterNodeList[i].Attributes.Count; j++)
                        {
                            // Any attribute whose value matches counts, whatever its name, and the
                            // first matching element wins; if that element lacks a value
                            // attribute, the indexer gives null and .Value throws, which the
                            // caller maps to the deploy-parameters error.
                            if (setParameterNodeList[i].Attributes[j].Value == "IIS Web Application Name")
                            {
                                return setParameterNodeList[i].Attributes["value"].Value;
                            }
                        }
                    }
                }
            }

            return String.Empty;
        }

        #endregion

        //************************************************************************************
        #region Version And DCPS Installed Path

        public static string GetDCPSInstalledPath(string siteName, string applicationName)
        {
            Version version = GetIISVersion();

            // Versions compare by major then minor: registry values 7 and 5 give 7.5, which takes
            // the IIS 7 path, as does 10.0; 6.x uses WMI, and anything older is rejected.
            if (version >= new Version(7, 0))
            {
                return GetDCPSInstalledPathOnIIS7(siteName, applicationName);
            }
            else if (version >= new Version(6, 0))
            {
                return GetDCPSInstalledPathOnIIS6WithWMI(siteName, applicationName);
            }
            else
            {
                throw new Exception(ERROR_IIS_VERSION_NOT_SUPPORTED);
            }
        }

        public static Version GetIISVersion()
        {
            // get IIS service version
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
                {
                    if (key != null)
                    {
                        // The cast to int suits DWORD values; a missing value returns the -1
                        // default, and a value of another type throws InvalidCastException.
                        int majorVersion = (int)key.GetValue("MajorVersion", -1);
                        int minorVersion = (int)key.GetValue("MinorVersion", -1);
                        if ((majorVersion != -1) && (minorVersion != -1))
                        {
                            return new Version(majorVersion, minorVersion);
                        }
                    }
                    throw new Exception(ERROR_IIS_REGISTRY_CANNOT_OPEN);
                }
            }
            catch
            {
                // Every failure, including a missing key and the throw just above, leaves with
                // this one message.
                throw new Exception(ERROR_IIS_REGISTRY_CANNOT_OPEN);
            }
        }

        private static string EscapeWqlString(string value)
        {
            if (value == null)
            {
                return value;
            }

            // Backslashes are doubled before quotes are escaped so the added backslashes are not
            // doubled again: O'Neil\X becomes O\'Neil\\X, which keeps the name inside the quoted
            // WQL literal.
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        public static string GetDCPSInstalledPathOnIIS6WithWMI(string siteName, string applicationName)
        {
            // WMI of IIS6
            var scope = new ManagementScope(
                        new ManagementPath(@"root\MicrosoftIISv2")
                         {
                                 Server = "localhost" 
                         });             

            ObjectQuery query = new ObjectQuery(
                     string.Format("SELECT Name from IIsWebServerSetting where ServerComment = '{0}'", EscapeWqlString(siteName)));

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
            {
                try
                {
                    using (ManagementObjectCollection queryCollection = searcher.Get())
                    {
                        // Zero matches and several sites sharing one display name are both
                        // reported as a missing site.
                        if (queryCollection.Count == 1)
                        {
                            try
                            {
                                foreach (ManagementObject mngObject in queryCollection)
                                {
                                    // The key combines the site's Name, "/root/" and the
                                    // application name to address its virtual directory, whose
                                    // path property is the physical folder.
                                    using (ManagementObject mngObject2 = new ManagementObject(scope,
                                            new ManagementPath("IISWebVirtualDirSetting='" + mngObject.Properties["Name"].Value.ToString() + "/root/" + applicationName + "'"), null))
                                    {
                                        try
                                        {
                                            string path = mngObject2.Properties["path"].Value.ToString();
                                            return path;
                                        }
                                        catch
                                        {
                                            throw new Exception(ERROR_WMI_FAILED);
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // ERROR_WMI_FAILED from reading the property passes through; any
                                // other exception in this block, such as a null Name, is reported
                                // as a missing application.
                                if (e.Message == ERROR_WMI_FAILED)
                                {
                                    throw e;
                                }

                                throw new Exception(ERROR_SPECIFIED_APPLICATION_DOES_NOT_EXIST);
                            }
                        }
                        else
                        {
                            throw new Exception(ERROR_SPECIFIED_SITE_DOES_NOT_EXIST);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Site and application errors keep their message so Main can stay silent about
                    // them; any other WMI error becomes ERROR_WMI_FAILED.
                    if ((e.Message == ERROR_SPECIFIED_SITE_DOES_NOT_EXIST)
                     || (e.Message == ERROR_SPECIFIED_APPLICATION_DOES_NOT_EXIST))
                    {
                        throw e;
                    }

                    throw new Exception(ERROR_WMI_FAILED);
                }
            }

            throw new Exception(ERROR_WMI_FAILED);
        }

        public static string GetDCPSInstalledPathOnIIS7(string siteName, string applicationName)
        {
            try {
                using (ServerManager serverManager = new ServerManager()) {
                    Site site;
                    Microsoft.Web.Administration.Application application;
                    VirtualDirectory virtualDirectory;

                    try {
                        // Single throws on zero or several matches, and both become
                        // ERROR_SPECIFIED_SITE_DOES_NOT_EXIST.
                        site = serverManager.Sites.Where(s => (s.Name == siteName)).Single();
                    } catch {
                        throw new Exception(ERROR_SPECIFIED_SITE_DOES_NOT_EXIST);
                    }

                    try {
                        // Application paths start with a slash, so "AppB" is matched as "/AppB",
                        // and an empty name matches the site root "/".
                        application = site.Applications.Where(a => (a.Path == ("/" + applicationName))).Single();
                    }
                    catch {
                        throw new Exception(ERROR_SPECIFIED_APPLICATION_DOES_NOT_EXIST);
                    }

                    // The "/" virtual directory is the application's own root; if it is missing,
                    // Single throws and the outer catch reports
                    // ERROR_WEB_ADMINISTRATION_DLL_FAILED.
                    virtualDirectory = application.VirtualDirectories.Where(v => (v.Path == "/")).Single();
                    return virtualDirectory.PhysicalPath;
                }
            } catch(Exception e) {
                // Failures opening or reading the server configuration lose their detail and
                // become ERROR_WEB_ADMINISTRATION_DLL_FAILED.
                if ((e.Message == ERROR_SPECIFIED_SITE_DOES_NOT_EXIST)
                 || (e.Message == ERROR_SPECIFIED_APPLICATION_DOES_NOT_EXIST))
                {
                    throw e;
                }

                throw new Exception(ERROR_WEB_ADMINISTRATION_DLL_FAILED);
            }
        }
        #endregion
    }
}
