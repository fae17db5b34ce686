/*
 * Checks two command-line install tools by running them under mono inside a private folder tree
 * built afresh for each test. The constructor writes that tree: the tools copied into Package/bin,
 * registry values for version 10.0, an applicationHost.config with two applications, the
 * parameters file and two database files. Run starts a tool with environment variables that point
 * the registry, the server config and the temp folder at this tree, and hands back its exit code
 * and standard output. Each test then judges the tool by the files it left in the tree, and
 * Dispose removes the tree.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tools.Tests
{
    /// <summary>
    /// Runs the two install tools as processes under mono against a site that the IIS stand-in
    /// describes, with IIS 10.0 in a private Mono registry and a private temp folder.
    /// 002 sits in a deploy layout, Package/bin, below Package/Archive.SetParameters.xml.
    /// </summary>
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID gives each test instance its own tree, so tests do not share files.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "tools-" + Guid.NewGuid().ToString("N"));

        public ToolsTests()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(P("Package/bin"));
            Directory.CreateDirectory(P("site/App_Data"));
            Directory.CreateDirectory(P("tmp"));
            // Key folder with values.xml in the layout read through MONO_REGISTRY_PATH (set in
            // Run); MajorVersion 10 and MinorVersion 0 should surface as "IIS version 10.0" in the
            // setup test.
            Directory.CreateDirectory(P("reg/LocalMachine/software/microsoft/inetstp"));
            foreach (string f in new[] { "BackupAndRecoverySDF.exe", "Microsoft.Web.Administration.dll" })
            {
                File.Copy(Path.Combine(bin, f), P("Package/bin/" + f));
            }
            File.WriteAllText(P("reg/LocalMachine/software/microsoft/inetstp/values.xml"),
                "<values><value name=\"MajorVersion\" type=\"int\">10</value><value name=\"MinorVersion\" type=\"int\">0</value></values>");
            // Application /dcps maps to the site folder; the parameters file below names
            // "Web/dcps", and the backup test depends on that resolving to site/App_Data.
            File.WriteAllText(P("applicationHost.config"),
                "<configuration><system.applicationHost><sites><site name=\"Web\">"
                + "<application path=\"/\" applicationPool=\"DefaultAppPool\"><virtualDirectory path=\"/\" physicalPath=\"" + P("www") + "\" /></application>"
                + "<application path=\"/dcps\" applicationPool=\"DefaultAppPool\"><virtualDirectory path=\"/\" physicalPath=\"" + P("site") + "\" /></application>"
                + "</site></sites></system.applicationHost></configuration>");
            File.WriteAllText(P("Package/Archive.SetParameters.xml"),
                "<parameters><setParameter name=\"IIS Web Application Name\" value=\"Web/dcps\" /></parameters>");
            // Two files, matching the count of two backed-up files asserted in the backup test.
            File.WriteAllText(P("site/App_Data/a.sdf"), "a");
            File.WriteAllText(P("site/App_Data/b.sdf"), "b");
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private string P(string relative)
        {
            return Path.Combine(root, relative);
        }

        private int Run(string exe, string args, out string output)
        {
            // The path is quoted because the temp root may contain spaces.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = P("reg");
            info.EnvironmentVariables["APPLICATIONHOST_CONFIG"] = P("applicationHost.config");
            info.EnvironmentVariables["TMPDIR"] = P("tmp");
            using (Process p = Process.Start(info))
            {
                // Output is read asynchronously before waiting, so a full pipe cannot block the
                // child while the test waits for it to exit.
                System.Threading.Tasks.Task<string> read = p.StandardOutput.ReadToEndAsync();
                // Gives the tool 60 seconds; if it is still running, the assertion fails.
                Assert.True(p.WaitForExit(60000));
                output = read.Result;
                return p.ExitCode;
            }
        }

        [Fact]
        public void BackupThenRestoreBringsBackTheSavedFiles()
        {
            string output;
            // Backup must put both database files into the backup folder under the private temp
            // folder.
            Assert.Equal(0, Run(P("Package/bin/BackupAndRecoverySDF.exe"), "/backup", out output));
            Assert.Equal(2, Directory.GetFiles(P("tmp/Mivolix_DCPS_Temp")).Length);

            // Changing the contents lets the restore be proven by content, not just by existence.
            File.WriteAllText(P("site/App_Data/a.sdf"), "changed");
            File.WriteAllText(P("site/App_Data/b.sdf"), "changed");
            Assert.Equal(0, Run(P("Package/bin/BackupAndRecoverySDF.exe"), "/restore", out output));
            Assert.Equal("a", File.ReadAllText(P("site/App_Data/a.sdf")));
            Assert.Equal("b", File.ReadAllText(P("site/App_Data/b.sdf")));
            // A successful restore also removes the backup folder.
            Assert.False(Directory.Exists(P("tmp/Mivolix_DCPS_Temp")));
        }

        [Fact]
        public void BackupWithoutParametersFileExitsSilentlyAndKeepsTheEarlierBackup()
        {
            // Without the parameters file the tool still exits with 0, and the only file left in
            // the backup folder is the earlier old.sdf, compared by full path.
            File.Delete(P("Package/Archive.SetParameters.xml"));
            Directory.CreateDirectory(P("tmp/Mivolix_DCPS_Temp"));
            File.WriteAllText(P("tmp/Mivolix_DCPS_Temp/old.sdf"), "old");

            string output;
            Assert.Equal(0, Run(P("Package/bin/BackupAndRecoverySDF.exe"), "/backup", out output));
            Assert.Equal(new[] { P("tmp/Mivolix_DCPS_Temp/old.sdf") }, Directory.GetFiles(P("tmp/Mivolix_DCPS_Temp")));
        }

        [Fact]
        public void SetupSetsTheSiteAppPoolThroughServerManagerAndLogsEachStep()
        {
            string output;
            // This tool is taken from the test output folder rather than the package; "Web" is the
            // site name.
            Assert.Equal(0, Run(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RunASPNetSetup.exe"), "Web", out output));
            Assert.Contains("applicationPool=\"ASP.NET v4.0\"", File.ReadAllText(P("applicationHost.config")));
            Assert.Contains("SetAppPool...done", output);
            // The output must contain each marker, "Step failed." included, even though the exit
            // code is 0.
            foreach (string step in new[] { "IIS version 10.0", "Install IIS feature", "RegisterIIS", "InstallSite", "Step failed." })
            {
                Assert.Contains(step, output);
            }
        }
    }
}
