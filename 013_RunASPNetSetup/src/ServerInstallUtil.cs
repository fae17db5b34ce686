/*
 * Automates preparing a Windows web server for the site. It installs the server role or optional
 * components by running system tools, registers the framework with aspnet_regiis and enables its
 * web service extension. It adds a wildcard script map, sets the app pool, runs the deploy script
 * and grants write access on the data folder. IIS 6 work goes through WMI in root\MicrosoftIISv2
 * and finds a site by its ServerComment; IIS 7 and later work goes through ServerManager and finds
 * a site by Name, and GetIISVersion reads the InetStp registry key to choose between them. Each
 * external tool runs synchronously with its output lines copied to Logger, so a step finishes
 * before the next starts, and the static members share no state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

namespace RunASPNetSetup
{
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    internal class ServerInstallUtil
    {
        /// <summary>
        /// Lists the ServerComment of every IIS 6 web site that WMI reports, in enumeration order,
        /// and logs each one. Any WMI error, such as a missing MicrosoftIISv2 namespace, propagates
        /// to the caller because nothing here catches it.
        /// </summary>
        public static List<string> GetSitesWithWMI()
        {
            List<string> ret = new List<string>();

            Logger.Write("Get site list from WMI");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\MicrosoftIISv2", "SELECT * FROM IIsWebServerSetting"))
            using (ManagementObjectCollection coll = searcher.Get())
            {
                foreach (ManagementObject obj in coll)
                {
                    Logger.Write("-----------------------------------");
                    Logger.Write("IIsWebServerSetting instance");
                    Logger.Write("-----------------------------------");
                    Logger.Write(string.Format("ServerComment: {0}", obj["ServerComment"]));
                    // This is the same property that SetupSiteInfo and the address methods compare
                    // against siteName, so these values are what callers should pass back.
                    ret.Add((string)obj["ServerComment"]);
                }
                Logger.Write("Get site list from WMI...done");
            }
            return ret;
        }
        /// <summary>
        /// Handles only the first site whose ServerComment equals siteName with a case-sensitive
        /// ==. It registers the runtime's script maps on that site's root and then adds the
        /// wildcard mapping. If no site matches, nothing changes and only the log shows the search.
        /// </summary>
        public static void SetupSiteInfo(string siteName)
        {
            Logger.Write("SetupSiteInfo...");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\MicrosoftIISv2", "SELECT * FROM IIsWebServerSetting"))
            using (ManagementObjectCollection coll = searcher.Get())
            {
                foreach (ManagementObject obj in coll)
                {
                    Logger.Write("-----------------------------------");
                    Logger.Write("IIsWebServerSetting instance");
                    Logger.Write("-----------------------------------");
                    Logger.Write(string.Format("ServerComment: {0}", obj["ServerComment"]));

                    if (siteName == (string)obj["ServerComment"])
                    {
                        // Name is the metabase key, such as W3SVC/1, so the argument becomes
                        // W3SVC/1/Root, the site's root virtual directory. aspnet_regiis runs
                        // first so that the wildcard step reads and extends the maps it has just
                        // written.
                        UpdateASPNetVersion(obj["Name"] + "/Root");
                        SetWildCardScriptMap(siteName);
                        break;
                    }

                }
                Logger.Write("SetupSiteInfo... done");
            }

        }
        /// <summary>
        /// Makes sure the root virtual directory of the named IIS 6 site has a wildcard (*) script
        /// map that points at aspnet_isapi.dll of the running framework. With that map, every
        /// request is handed to ASP.NET, not only requests for mapped extensions. A WQL query on
        /// ServerComment finds the site, and its root is then opened directly by key.
        /// </summary>
        public static void SetWildCardScriptMap(string siteName)
        {
            Logger.Write("SetScriptMap...");

            ManagementScope _mScope;

            _mScope = new ManagementScope(new ManagementPath(@"root\MicrosoftIISv2") { Server = "localhost" });

            // The name is escaped first so a quote inside it cannot end the WQL string literal;
            // the invariant culture keeps the formatting fixed.
            ObjectQuery query = new ObjectQuery(
                string.Format(System.Globalization.CultureInfo.InvariantCulture, "SELECT Name from IIsWebServerSetting where ServerComment = '{0}'", EscapeWqlString(siteName)));

            // The DLL is taken from the directory of the runtime this process runs on, so the
            // mapping matches the framework the setup tool itself uses.
            string isapiDll = System.IO.Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"aspnet_isapi.dll");
            Logger.Write("isapiDll : " + isapiDll);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(_mScope, query))
            using (ManagementObjectCollection coll = searcher.Get())
            {
                foreach (ManagementObject obj in coll)
                {
                    // The key is the site's Name plus /root, e.g. W3SVC/1/root, which addresses
                    // the root virtual directory's settings object.
                    using (ManagementObject queryObj = new ManagementObject(_mScope, new ManagementPath(@"IISWebVirtualDirSetting='" + obj.Properties["Name"].Value.ToString() + "/root'"), null))
                    {

                        // ScriptMaps is an array of embedded ScriptMap objects. When it is
                        // missing, the site is left untouched and the gap is only logged.
                        object[] arrScriptMaps = (object[])queryObj["ScriptMaps"];
                        if (arrScriptMaps == null)
                        {
                            Logger.Write("Cannot find site ScriptMaps");
                        }
                        else
                        {
                            SetScriptMap(queryObj, isapiDll, arrScriptMaps);
                        }
                        Logger.Write("SetScriptMap... done");

                    }
                }

            }

        }

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslashes added for quotes
        /// are not doubled again. For example, My 'A' Site becomes My \'A\' Site and a\b becomes
        /// a\\b. A null value is returned unchanged.
        /// </summary>
        private static string EscapeWqlString(string value)
        {
            if (value == null)
                return value;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Looks through the existing entries for one that is both a wildcard and bound to
        /// isapiDll. If one is found, that entry's processor, flags and verbs are rewritten and
        /// saved. Otherwise a new wildcard entry, built from a copy of the first entry, is appended
        /// and the whole array is saved with UpdateOrCreate. Any exception raised while inspecting
        /// or updating an entry is swallowed, and the loop moves on to the next entry.
        /// </summary>
        private static void SetScriptMap(ManagementObject queryObj, string isapiDll, object[] arrScriptMaps)
        {
            // The value is passed through the helper and reset there when the ISAPI check fails;
            // the loop stops as soon as it becomes true.
            bool hasWildCard = false;
            foreach (object arrValue in arrScriptMaps)
            {
                Logger.Write(string.Format("ScriptMaps: {0}", arrValue));
                try
                {
                    hasWildCard = HasISAPIWildCardMapping(isapiDll, hasWildCard, arrValue);

                    if (hasWildCard)
                    {
                        Logger.Write("Has wildcard");
                        ((ManagementBaseObject)arrValue).SetPropertyValue("ScriptProcessor", isapiDll);
                        ((ManagementBaseObject)arrValue).SetPropertyValue("Extensions", "*");
                        ((ManagementBaseObject)arrValue).SetPropertyValue("Flags", 0);
                        ((ManagementBaseObject)arrValue).SetPropertyValue("IncludedVerbs", "GET,HEAD,POST,DEBUG");
                        // Saves the virtual directory and stops at the first qualifying entry; the
                        // else branch below then saves it once more.
                        queryObj.Put();
                        break;
                    }
                }
                catch
                {
                }
            }
            // Reached when no entry was a wildcard bound to isapiDll, including when a wildcard
            // exists for a different processor.
            if (!hasWildCard)
            {
                Logger.Write("Create wildcard");

                //create array
                List<ManagementBaseObject> arrMaps = new List<ManagementBaseObject>();
                // The existing entries are copied over because ScriptMaps is replaced as a whole
                // array, and anything not in the new array would be dropped.
                foreach (object obj in arrScriptMaps) arrMaps.Add((ManagementBaseObject)obj);

                // Requires at least one existing entry, since entry zero serves as the template.
                // Cloning it yields an object of the same embedded class, and the four relevant
                // properties are then overwritten.
                ManagementBaseObject ScriptMap1 = (ManagementBaseObject)((ManagementBaseObject)arrScriptMaps[0]).Clone();
                ScriptMap1.SetPropertyValue("ScriptProcessor", isapiDll);
                ScriptMap1.SetPropertyValue("Extensions", "*");
                ScriptMap1.SetPropertyValue("Flags", 0);
                ScriptMap1.SetPropertyValue("IncludedVerbs", "GET,HEAD,POST,DEBUG");
                arrMaps.Add(ScriptMap1);

                queryObj.SetPropertyValue("ScriptMaps", arrMaps.ToArray());

                // UpdateOrCreate writes the changed ScriptMaps back onto the existing virtual
                // directory object.
                PutOptions options = new PutOptions();
                options.Type = PutType.UpdateOrCreate;
                queryObj.Put(options);
            }
            else
            {
                queryObj.Put();
            }

        }
        /// <summary>
        /// Checks the properties of one ScriptMap. It counts as a wildcard when Extensions is
        /// exactly *, and as ISAPI when ScriptProcessor equals isapiDll ignoring case. The result
        /// is true only if both hold. For example, Extensions * with ScriptProcessor C:\other.dll
        /// gives false, so the caller appends its own entry instead of changing that one.
        /// </summary>
        private static bool HasISAPIWildCardMapping(string isapiDll, bool hasWildCard, object arrValue)
        {
            bool hasISAPI = false;
            foreach (PropertyData data in ((ManagementBaseObject)arrValue).Properties)
            {
                Logger.Write(data.Name + " : " + data.Value.ToString());

                if (data.Name == "Extensions" && (string)data.Value == "*")
                {
                    hasWildCard = true;
                }
                if (data.Name == "ScriptProcessor"
                    && string.Compare((string)data.Value, isapiDll, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    hasISAPI = true;
                }
            }
            if (hasWildCard && !hasISAPI)
            {
                hasWildCard = false;
            }

            return hasWildCard;
        }

        /// <summary>
        /// Runs aspnet_regiis -sn on the given metabase path, which registers the current runtime's
        /// script maps at that path without recursing into child paths, and blocks until the tool
        /// exits. The outcome shows only in the logged output lines.
        /// </summary>
        public static void UpdateASPNetVersion(string name)
        {
            Logger.Write("UpdateASPNetVersion for " + name);

            string exeFile = System.IO.Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"aspnet_regiis.exe");
            Logger.Write("exe " + exeFile);

            using (Process aspnetSetupProcess = new Process())
            {
                aspnetSetupProcess.StartInfo.UseShellExecute = false;
                aspnetSetupProcess.StartInfo.CreateNoWindow = true;

                aspnetSetupProcess.StartInfo.FileName = exeFile;
                aspnetSetupProcess.StartInfo.Arguments = "-sn " + name;
                aspnetSetupProcess.StartInfo.RedirectStandardError = true;
                aspnetSetupProcess.StartInfo.RedirectStandardOutput = true;
                aspnetSetupProcess.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                aspnetSetupProcess.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                aspnetSetupProcess.Start();
                // Both streams are read asynchronously line by line before waiting. Waiting first
                // and reading afterwards could stall the tool once a pipe buffer fills, and this
                // way each line reaches Logger as it arrives.
                aspnetSetupProcess.BeginErrorReadLine();
                aspnetSetupProcess.BeginOutputReadLine();
                aspnetSetupProcess.WaitForExit();
            }

            Logger.Write("UpdateASPNetVersion... done");
        }

        /// <summary>
        /// Logs one line of a tool's error stream; every process-running method in this class uses
        /// this handler.
        /// </summary>
        private static void process_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Logger.Write(e.Data);
        }

        /// <summary>
        /// Logs one line of a tool's standard output; every process-running method in this class
        /// uses this handler.
        /// </summary>
        public static void process_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Logger.Write(e.Data);
        }
        /// <summary>
        /// Calls EnableWebServiceExtension on the W3SVC IIsWebService object, which allows the
        /// framework's ISAPI extension in the IIS 6 web service extension list. Only
        /// ManagementException is caught: it is logged and shown to the user in a message box, and
        /// any other exception propagates.
        /// </summary>
        public static void SetRestrictionList()
        {
            //Allow ASP.NET4.0
            try
            {
                Logger.Write("SetRestrictionList");
                using (ManagementObject param = new ManagementObject("root\\MicrosoftIISv2",
                    "IIsWebService.Name='W3SVC'",
                    null))
                {
                    ManagementBaseObject inputParam = param.GetMethodParameters("EnableWebServiceExtension");
                    inputParam["Extension"] = "ASP.NET v4.0.30319";

                    // invoke method, pass the in parameters
                    param.InvokeMethod("EnableWebServiceExtension", inputParam, null);
                    Logger.Write("SetRestrictionList...done");
                }
            }
            catch (ManagementException err)
            {
                Logger.Write("SetRestrictionList failed." + err.Message + " " + err.StackTrace.ToString());
                MessageBox.Show("An error occurred while trying to execute the WMI method: " + err.Message);
            };
        }
        /// <summary>
        /// Runs the Windows Server 2003 optional component manager with the iisInstall.inf answer
        /// file found next to this assembly, so components are added unattended as that file lists.
        /// Blocks until the tool exits.
        /// </summary>
        public static void RunIISConfigOn2k3()
        {
            // The path is wrapped in quotes so that a folder name containing spaces stays a single
            // argument to sysocmgr.
            string filename = "\"" + Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "iisInstall.inf") + "\"";
            Logger.Write("RunIISConfigOn2k3");
            Logger.Write(filename + " " + File.Exists(filename.Trim('"')));
            using (Process p = new Process())
            {
                //start the process
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.FileName = "sysocmgr.exe";
                p.StartInfo.Arguments = Environment.ExpandEnvironmentVariables("/i:%windir%\\inf\\sysoc.inf /u:") + filename;
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                p.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                p.WaitForExit();
            }
            Logger.Write("RunIISConfigOn2k3...done");
        }
        /// <summary>
        /// aspnet_regiis -ir installs the current runtime into IIS without changing the script maps
        /// of existing applications; per-site maps are set separately by UpdateASPNetVersion.
        /// </summary>
        public static void RegisterIIS()
        {
            string filename = System.IO.Path.Combine(RuntimeEnvironment.GetRuntimeDirectory(), @"aspnet_regiis.exe");
            Logger.Write("RegisterIIS");
            Logger.Write(filename + " " + File.Exists(filename));
            using (Process aspnetSetupProcess = new Process())
            {
                aspnetSetupProcess.StartInfo.UseShellExecute = false;
                aspnetSetupProcess.StartInfo.CreateNoWindow = true;

                aspnetSetupProcess.StartInfo.FileName = filename;
                aspnetSetupProcess.StartInfo.Arguments = "-ir";
                aspnetSetupProcess.StartInfo.RedirectStandardError = true;
                aspnetSetupProcess.StartInfo.RedirectStandardOutput = true;
                aspnetSetupProcess.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                aspnetSetupProcess.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                aspnetSetupProcess.Start();
                aspnetSetupProcess.BeginErrorReadLine();
                aspnetSetupProcess.BeginOutputReadLine();
                aspnetSetupProcess.WaitForExit();
            }
            Logger.Write("RegisterIIS..done");
        }
        /// <summary>
        /// Returns true when the InetStp key exists and has a MajorVersion value. The -1 default
        /// makes a missing value count as no IIS. The cast expects a DWORD value, and any other
        /// type throws InvalidCastException.
        /// </summary>
        public static bool CheckIISVersion()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
            {
                if (key != null)
                {
                    int major = (int)key.GetValue("MajorVersion", -1);
                    int minor = (int)key.GetValue("MinorVersion", -1);
                    return major >= 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Runs Archive.deploy.cmd from this assembly's folder through the command interpreter. The
        /// /Y switch makes the script perform the deployment rather than a trial run. Blocks until
        /// the script exits and logs its output.
        /// </summary>
        public static void InstallSite()
        {
            Logger.Write("InstallSite by Web Deploy v2.0");
            using (Process p = new Process())
            {
                string archiveFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    "Archive.deploy.cmd");

                p.StartInfo.FileName = Environment.GetEnvironmentVariable("ComSpec");
                p.StartInfo.CreateNoWindow = true;
                p.StartInfo.UseShellExecute = false;
                // cmd /c strips the first and last quote when the command line starts with a
                // quote, so the extra outer pair is needed. For example, /c ""C:\My
                // Dir\Archive.deploy.cmd" /Y " keeps the quoted path intact.
                p.StartInfo.Arguments = "/c \"\"" + archiveFile + "\" /Y \"";
                p.StartInfo.RedirectStandardError = true;
                p.StartInfo.RedirectStandardOutput = true;
                p.OutputDataReceived += new DataReceivedEventHandler(process_OutputDataReceived);
                p.ErrorDataReceived += new DataReceivedEventHandler(process_ErrorDataReceived);
                p.Start();
                p.BeginErrorReadLine();
                p.BeginOutputReadLine();
                p.WaitForExit();
            }
            Logger.Write("InstallSite...Done");

        }

        /// <summary>
        /// Grants NETWORK SERVICE write access on the data folder under common application data and
        /// on every subfolder. Does nothing when that folder is missing. Any failure is logged
        /// instead of thrown, so setup continues.
        /// </summary>
        public static void SetAclForDCPSData()
        {
            try
            {
                String directoryPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Mivolix\dcps");
                if (!Directory.Exists(directoryPath))
                    return;


                Logger.Write("Update DCPS folder ACL...");
                UpdateAclForDCPSFolder(directoryPath);
                Logger.Write("Update DCPS folder ACL...done");
            }
            catch (Exception e)
            {
                Logger.Write("Failed to set acl" + e.Message + " " + e.StackTrace);
            }
        }



        /// <summary>
        /// Adds an allow-Write rule for NETWORK SERVICE to this directory and then recurses into
        /// each child. The rule is built without inheritance flags, so it covers only the directory
        /// itself, which is why every subdirectory is visited and given its own rule; files keep
        /// their current ACLs. A failure inside the child loop is swallowed and ends the walk over
        /// the remaining siblings at that level.
        /// </summary>
        private static void UpdateAclForDCPSFolder(string dirToData)
        {
            DirectoryInfo dInfo = new DirectoryInfo(dirToData);
            System.Security.AccessControl.DirectorySecurity dSecurity = dInfo.GetAccessControl();
            Logger.Write("Set acl: " + dirToData);
            dSecurity.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule("NT AUTHORITY\\NETWORK SERVICE", System.Security.AccessControl.FileSystemRights.Write, System.Security.AccessControl.AccessControlType.Allow));
            dInfo.SetAccessControl(dSecurity);
            string[] dirs = Directory.GetDirectories(dirToData);
            try
            {
                foreach (string dir in dirs)
                {
                    UpdateAclForDCPSFolder(dir);
                }
            }
            catch
            { }

        }


        /// <summary>
        /// Uses servermanagercmd to add the Web-Server role, then adds the NET-Framework feature on
        /// OS version 6.0 only. The two steps run in this order, as the inline comment requires.
        /// Output is not redirected, so neither tool's results reach the log.
        /// </summary>
        public static void InstallWebServerFor2K8()
        {
            //install iis7
            Logger.Write("Install IIS feature");
            using (Process compFeaturesProcess = new Process())
            {
                compFeaturesProcess.StartInfo.UseShellExecute = false;
                compFeaturesProcess.StartInfo.CreateNoWindow = true;
                compFeaturesProcess.StartInfo.FileName = "servermanagercmd.exe";
                compFeaturesProcess.StartInfo.Arguments = "-install Web-Server";
                compFeaturesProcess.Start();
                compFeaturesProcess.WaitForExit();
            }
            //need to install webserver first.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0)
            {
                //wcf accordingly
                Logger.Write("Install NetFramework for WCF");
                using (Process compFeaturesProcess = new Process())
                {
                    compFeaturesProcess.StartInfo.UseShellExecute = false;
                    compFeaturesProcess.StartInfo.CreateNoWindow = true;
                    compFeaturesProcess.StartInfo.FileName = "servermanagercmd.exe";
                    compFeaturesProcess.StartInfo.Arguments = "-install NET-Framework";
                    compFeaturesProcess.Start();
                    compFeaturesProcess.WaitForExit();
                }
            }
            Logger.Write("Install IIS feature...done");

        }
        public static void InstallWebServerFor2K8_2(bool restart)
        {
        }
        /// <summary>
        /// Adds the Desktop-Experience feature with servermanagercmd. When restart is true, the
        /// -restart switch lets the tool reboot the machine if the feature needs it, so the process
        /// may not continue past this call.
        /// </summary>
        public static void InstallDesktopExperience(bool restart)
        {
            //install Desktop experience
            Logger.Write("Install Desktop-Experience");
            using (Process compFeaturesProcess = new Process())
            {
                compFeaturesProcess.StartInfo.UseShellExecute = false;
                compFeaturesProcess.StartInfo.CreateNoWindow = true;
                compFeaturesProcess.StartInfo.FileName = "servermanagercmd.exe";
                if (restart)
                {
                    compFeaturesProcess.StartInfo.Arguments = "-install Desktop-Experience -restart";
                }
                else
                {
                    compFeaturesProcess.StartInfo.Arguments = "-install Desktop-Experience ";
                }
                compFeaturesProcess.Start();
                compFeaturesProcess.WaitForExit();
            }

            Logger.Write("Install Desktop-Experience....done");
        }

        /// <summary>
        /// Points the root application of the IIS 7 or later site with this Name at the application
        /// pool named ASP.NET v4.0, then commits the change. Any exception is logged and shown in a
        /// message box, not rethrown.
        /// </summary>
        public static void SetAppPool(string siteName)
        {
            try
            {
                Logger.Write("SetAppPool for " + siteName);
                using (Microsoft.Web.Administration.ServerManager serverManager = new Microsoft.Web.Administration.ServerManager())
                {
                    serverManager.Sites[siteName].Applications["/"].ApplicationPoolName = "ASP.NET v4.0";
                    serverManager.CommitChanges();
                    Logger.Write("SetAppPool...done");
                }
            }
            catch (Exception ex)
            {
                Logger.Write("SetAppPool failed. " + ex.Message + " " + ex.StackTrace.ToString());
                MessageBox.Show("Error: Cannot select application pool for the application." + Environment.NewLine + ex.Message);
            }
        }



        /// <summary>
        /// Lists every IIS 7 or later site through ServerManager, using each site's ToString form.
        /// On error, the list gathered so far is returned, which may be empty.
        /// </summary>
        public static List<String> GetSitesByServerManager()
        {
            List<string> sites = new List<string>();

            try
            {
                Logger.Write("Enumerating Web Site by Server Manager");
                using (Microsoft.Web.Administration.ServerManager serverManager = new Microsoft.Web.Administration.ServerManager())
                {
                    foreach (var site in serverManager.Sites)
                    {
                        sites.Add(site.ToString());
                        Logger.Write(site.ToString());
                    }
                    Logger.Write("Enumerating Web Site done");
                }

            }
            catch (Exception ex)
            {
                Logger.Write("Cannot enumerate site:" + ex.Message + " " + ex.StackTrace.ToString());

            }
            return sites;
        }

        public static void InstallDesktopExperience2(bool restart)
        {
        }

        private void SetAppPoolUsingPowerShell()
        {
        }

        /// <summary>
        /// Chooses the lookup by IIS version: 7.0 or later uses ServerManager, and 6.x uses WMI.
        /// For example, registry values 7 and 5 give Version 7.5, which is at least 7.0, so the IIS
        /// 7 path is used. A missing key gives 0.0, which produces an empty string. Any exception
        /// from either lookup, such as an unknown site or application, is logged and also turns
        /// into an empty string.
        /// </summary>
        public static string GetDCPSInstalledPath(string siteName, string applicationName)
        {
            try
            {
                Logger.Write("GetDCPSInstalledPath");
                Version iisVer = GetIISVersion();
                if (iisVer >= new Version(7, 0))
                {
                    return GetDCPSInstalledPathOnIIS7(siteName, applicationName);
                }
                if (iisVer >= new Version(6, 0))
                {
                    return GetDCPSInstalledPathOnIIS6WithWMI(siteName, applicationName);
                }
            }
            catch (Exception ex)
            {
                Logger.Write("GetDCPSInstalledPath failed " + ex.Message + " " + ex.StackTrace.ToString());
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads MajorVersion and MinorVersion from InetStp. Returns Version 0.0 when the key or
        /// either value is missing, so both the 6.0 and 7.0 comparisons in callers fail.
        /// </summary>
        public static Version GetIISVersion()
        {
            Version ver = new Version();


            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\InetStp", false))
            {
                if (key != null)
                {
                    int major = (int)key.GetValue("MajorVersion", -1);
                    int minor = (int)key.GetValue("MinorVersion", -1);
                    if (major != -1 && minor != -1)
                    {
                        return new Version(major, minor);
                    }
                }
            }
            return ver;

        }

        /// <summary>
        /// Opens the IIS 6 virtual directory Name/root/applicationName of the first site whose
        /// ServerComment matches and returns its physical path. Reading a directory that does not
        /// exist throws a ManagementException. An empty string comes back only when no site
        /// matches.
        /// </summary>
        public static string GetDCPSInstalledPathOnIIS6WithWMI(string siteName, string applicationName)
        {
            ManagementScope _mScope = new ManagementScope(new ManagementPath(@"root\MicrosoftIISv2") { Server = "localhost" });

            ObjectQuery query = new ObjectQuery(
                string.Format("SELECT Name from IIsWebServerSetting where ServerComment = '{0}'", EscapeWqlString(siteName)));

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(_mScope, query))
            using (ManagementObjectCollection coll = searcher.Get())
            {
                foreach (ManagementObject obj in coll)
                {
                    using (ManagementObject queryObj = new ManagementObject(_mScope, new ManagementPath(@"IISWebVirtualDirSetting='" + obj.Properties["Name"].Value.ToString() + "/root/" + applicationName + "'"), null))
                    {

                        return queryObj.Properties["path"].Value.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Finds the site, then the application whose path is / plus applicationName, e.g. /dcps,
        /// then that application's root virtual directory. Each Single call throws
        /// InvalidOperationException unless exactly one item matches; GetDCPSInstalledPath turns
        /// that into an empty result.
        /// </summary>
        public static string GetDCPSInstalledPathOnIIS7(string siteName, string applicationName)
        {
            using (Microsoft.Web.Administration.ServerManager serverMgr = new Microsoft.Web.Administration.ServerManager())
            {
                var site = serverMgr.Sites.Where(s => s.Name == siteName).Single();
                var app = site.Applications.Where(a => a.Path == "/" + applicationName).Single();
                var vdir = app.VirtualDirectories.Where(v => v.Path == "/").Single();
                return vdir.PhysicalPath;
            }
        }

        /// <summary>
        /// Appends the machine's DNS domain to the host name unless the host name already contains
        /// it. For example, host srv with domain corp.example gives srv.corp.example. Contains is a
        /// case-sensitive substring test.
        /// </summary>
        public static string GetFQDN()
        {
            string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName;
            string hostName = System.Net.Dns.GetHostName();

            string myFQDN = "";
            if (!hostName.Contains(domainName))
                myFQDN = hostName + "." + domainName;
            else
                myFQDN = hostName;

            return myFQDN;
        }

        /// <summary>
        /// Returns the first IPv4 address resolved for this machine's host name, skipping IPv6
        /// entries, or an empty string when there is none. On a machine with several adapters, the
        /// choice follows the resolver's order.
        /// </summary>
        public static string GetSelfAddress()
        {
            string strHostName = System.Net.Dns.GetHostName();
            System.Net.IPAddress[] addr = System.Net.Dns.GetHostAddresses(strHostName);
            foreach (var ipaddress in addr)
            {
                if (ipaddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    return ipaddress.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Searches the IIS 6 site whose ServerComment matches for the first ServerBinding that has
        /// a Port property and whose application resolves to a virtual path. It builds the URL from
        /// this machine's IPv4 address. Returns an empty string when the site is not found or no
        /// binding qualifies.
        /// </summary>
        public static String GetRemoteSiteAddressIIS6WithWMI(string siteName, string applicationName)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\MicrosoftIISv2", "SELECT * FROM IIsWebServerSetting"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    if (siteName == (string)obj["ServerComment"])
                    {
                        // Each binding is an embedded object; only its Port property is read, so
                        // the binding's IP and host header play no part in the URL.
                        object[] arrBinding = (object[])obj["ServerBindings"];
                        foreach (object arrValue in arrBinding)
                        {
                            foreach (PropertyData binding in ((ManagementBaseObject)arrValue).Properties)
                            {
                                if (binding.Name == "Port")
                                {
                                    String virtualDirName = GetVirtualDirNameWithWMI(siteName, applicationName);
                                    if (!string.IsNullOrEmpty(virtualDirName))
                                    {
                                        return GetRemoteSiteAddress(binding, virtualDirName);
                                    }
                                }

                            }
                        }
                        return string.Empty;
                    }
                }
                return string.Empty;
            }
        }

        private static string GetRemoteSiteAddress(PropertyData data, string virtualDirName)
        {
            Int32 port = Int32.Parse((string)data.Value, System.Globalization.CultureInfo.InvariantCulture);
            if (port == 80)
            {
                return "http://" + GetSelfAddress() + virtualDirName;
            }
            else
            {
                return "http://" + GetSelfAddress() + ":" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + virtualDirName;

            }
        }


        /// <summary>
        /// Runs the same search as GetRemoteSiteAddressIIS6WithWMI, but the URL host is localhost,
        /// so the address only works on the server itself.
        /// </summary>
        public static String GetSiteAddressIIS6WithWMI(string siteName, string applicationName)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\MicrosoftIISv2", "SELECT * FROM IIsWebServerSetting"))
            {
                foreach (ManagementObject obj in searcher.Get())
                {
                    if (siteName == (string)obj["ServerComment"])
                    {
                        object[] arrBinding = (object[])obj["ServerBindings"];
                        foreach (object arrValue in arrBinding)
                        {
                            foreach (PropertyData binding in ((ManagementBaseObject)arrValue).Properties)
                            {
                                if (binding.Name == "Port")
                                {
                                    String virtualDirName = GetVirtualDirNameWithWMI(siteName, applicationName);
                                    if (!string.IsNullOrEmpty(virtualDirName))
                                    {
                                        return GetLocalHostAddress(binding, virtualDirName);
                                    }
                                }

                            }
                        }
                        return string.Empty;

                    }
                }

                return string.Empty;
            }
        }
        private static string GetLocalHostAddress(PropertyData data, string virtualDirName)
        {
            Int32 port = Int32.Parse((string)data.Value, System.Globalization.CultureInfo.InvariantCulture);
            if (port == 80)
            {
                return "http://localhost" + virtualDirName;
            }
            else
            {
                return "http://localhost:" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + virtualDirName;

            }
        }


        /// <summary>
        /// Turns the metabase name of the application's virtual directory into a URL path. For
        /// example, W3SVC/1/root/dcps loses W3SVC/ to become 1/root/dcps. Cutting the site id 1/
        /// leaves root/dcps, and dropping the four letters of root gives /dcps. Returns an empty
        /// string if no site matches or the remainder does not start with root.
        /// </summary>
        private static string GetVirtualDirNameWithWMI(string siteName, string applicationName)
        {
            ManagementScope _mScope = new ManagementScope(new ManagementPath(@"root\MicrosoftIISv2") { Server = "localhost" });

            ObjectQuery query = new ObjectQuery(
                string.Format("SELECT Name from IIsWebServerSetting where ServerComment = '{0}'", EscapeWqlString(siteName)));

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(_mScope, query))
            using (ManagementObjectCollection coll = searcher.Get())
            {
                foreach (ManagementObject obj in coll)
                {
                    using (ManagementObject queryObj = new ManagementObject(_mScope, new ManagementPath(@"IISWebVirtualDirSetting='" + obj.Properties["Name"].Value.ToString() + "/root/" + applicationName + "'"), null))
                    {

                        string vdir = queryObj.Properties["Name"].Value.ToString();
                        vdir = vdir.Replace(@"W3SVC/", "");
                        // Adding one to IndexOf keeps the slash inside siteId, so strVDir starts
                        // right after it.
                        string siteId = vdir.Substring(0, vdir.IndexOf('/') + 1);
                        string strVDir = vdir.Substring(siteId.Length);
                        if (strVDir.IndexOf("root", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            string strPathOfWebsite = strVDir.Substring(4);

                            return strPathOfWebsite;
                        }
                    }
                }
            }
            return string.Empty;
        }
        public static string GetLocalUrlOnIIS7(string siteName, string applicationName)
        {
            using (Microsoft.Web.Administration.ServerManager serverMgr = new Microsoft.Web.Administration.ServerManager())
            {
                var site = serverMgr.Sites.Where(s => s.Name == siteName).Single();
                foreach (Microsoft.Web.Administration.Binding bind in site.Bindings)
                {
                    if (bind.BindingInformation.StartsWith("*:", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // IndexOf(':', 2) finds the colon after the port. For *:8080:host it
                            // returns 6, so the substring starts at 2 with length 4 and yields
                            // 8080.
                            string str1 = bind.BindingInformation.Substring(2, bind.BindingInformation.IndexOf(':', 2) - 2);
                            Int32 port = Int32.Parse(str1, System.Globalization.CultureInfo.InvariantCulture);
                            if (port == 80)
                            {
                                var app = site.Applications.Where(a => a.Path == "/" + applicationName).Single();
                                var vdir = app.VirtualDirectories.Where(v => v.Path == "/").Single();
                                return bind.Protocol + @"://localhost" + vdir.Path + applicationName;
                            }
                            else
                            {
                                var app = site.Applications.Where(a => a.Path == "/" + applicationName).Single();
                                var vdir = app.VirtualDirectories.Where(v => v.Path == "/").Single();
                                return bind.Protocol + @"://localhost:" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + vdir.Path + applicationName;
                            }
                        }
                        catch
                        {
                        }
                    }
                }

            }
            return string.Empty;
        }

        public static string GetRemoteUrlOnIIS7(string siteName, string applicationName)
        {
            int port = 80;
            string scheme = "http";
            using (Microsoft.Web.Administration.ServerManager serverMgr = new Microsoft.Web.Administration.ServerManager())
            {
                var site = serverMgr.Sites.Where(s => s.Name == siteName).Single();
                foreach (Microsoft.Web.Administration.Binding bind in site.Bindings)
                {
                    if (bind.IsIPPortHostBinding)
                    {
                        port = bind.EndPoint.Port;
                        scheme = bind.Protocol;
                        if (bind.EndPoint.Address.ToString() != "0.0.0.0")
                        {
                            // EndPoint.ToString gives address:port, so the port appears in this
                            // URL even when it is 80.
                            var url = bind.Protocol + "://" + bind.EndPoint.ToString();
                            var app = site.Applications.Where(a => a.Path == "/" + applicationName).Single();
                            var vdir = app.VirtualDirectories.Where(v => v.Path == "/").Single();
                            return url + vdir.Path + applicationName;
                        }
                    }
                }

                // Reached only when no binding had a specific address. The application lookup is
                // repeated here and throws if the application is absent.
                var app2 = site.Applications.Where(a => a.Path == "/" + applicationName).Single();
                var vdir2 = app2.VirtualDirectories.Where(v => v.Path == "/").Single();
                // port holds the last IP-based binding's port; when no such binding exists it
                // stays 80 and is omitted from the URL.
                if (port == 80)
                {
                    return scheme + "://" + GetSelfAddress() + vdir2.Path + applicationName;
                }
                else
                {
                    return scheme + "://" + GetSelfAddress() + ":" + port.ToString(System.Globalization.CultureInfo.InvariantCulture) + vdir2.Path + applicationName;
                }
            }

        }

        /// <summary>
        /// Reports whether the product's registry key under HKLM names an InstallPath folder that
        /// exists. A 64-bit process explicitly opens the 32-bit registry view so it reads the same
        /// key a 32-bit process would see. A missing key causes an exception that is swallowed,
        /// giving false; a missing value passes null to Directory.Exists, which also returns false.
        /// </summary>
        public static bool IsPDFExtensionInstalled()
        {
            try
            {
                if (Environment.Is64BitProcess)
                {
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    using (RegistryKey key = hklm.OpenSubKey(@"SOFTWARE\MIVOLIX\MIVOLIX Scan ENC"))
                    {
                        return Directory.Exists((string)key.GetValue("InstallPath"));
                    }
                }
                else
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\MIVOLIX\MIVOLIX Scan ENC"))
                    {
                        return Directory.Exists((string)key.GetValue("InstallPath"));
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
