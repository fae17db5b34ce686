/*
 * Runs the upload destination plug-in against a local Python server script that stores uploads
 * under a temporary root. It covers uploads into subfolders, refusal of an existing file unless
 * overwriting, wrong credentials and connection checks, and settings that round-trip, including a
 * file marked with an older format version. One server process serves every test of the class;
 * each test builds fresh actions from the template with user scan.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mivolix.Action;
using Xunit;

namespace Destinations.Tests
{
    /// <summary>
    /// Runs stubs/sharepoint_server.py on a free port of 127.0.0.1 with user "scan", password "secret".
    /// </summary>
    public class SharePointServer : IDisposable
    {
        /// <summary>
        /// New temporary folder per server; the script stores uploads under it, so tests check
        /// paths there.
        /// </summary>
        public readonly string Root = Plugin.TempDir();
        public readonly int Port;
        private readonly Process process;

        /// <summary>
        /// Picks a free port by binding port 0, starts the script and polls up to 100 times at 100
        /// ms, returning at the first connection; if none succeeds the constructor still ends
        /// normally.
        /// </summary>
        public SharePointServer()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string script = Path.Combine(Plugin.BinDir, "..", "stubs", "sharepoint_server.py");
            // {0} is the script, {1} the port and {2} the root, the paths quoted; output is read
            // asynchronously so the child is not blocked by full pipes.
            process = Process.Start(new ProcessStartInfo("python3", string.Format("\"{0}\" --port {1} --root \"{2}\" --user scan --password secret", script, Port, Root)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", Port))
                    {
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>
        /// Only the process is killed; Root stays on disk.
        /// </summary>
        public void Dispose()
        {
            process.Kill();
        }
    }

    /// <summary>
    /// The shared server means tests keep to different folders, "docs" and "denied".
    /// </summary>
    public class SharePointDestinationTests : IClassFixture<SharePointServer>
    {
        private readonly Plugin plugin = new Plugin("SharePoint.adi");
        private readonly SharePointServer server;

        public SharePointDestinationTests(SharePointServer server)
        {
            this.server = server;
        }

        private IAction Destination(string folder, string password, bool overwrite)
        {
            IAction action = plugin.FromTemplate("SharePoint");
            Plugin.Set(action, "TargetUri", new Uri(string.Format("http://127.0.0.1:{0}/{1}", server.Port, folder)));
            Plugin.Set(action, "UserName", "scan");
            Plugin.Set(action, "Password", password);
            Plugin.Set(action, "OverwriteFile", overwrite);
            return action;
        }

        /// <summary>
        /// Each page gets its own temporary folder but is always named page.txt, so successive
        /// uploads to one subfolder meet the same name.
        /// </summary>
        private static string Page(string text)
        {
            string file = Path.Combine(Plugin.TempDir(), "page.txt");
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void UploadsIntoTheSubfolderAndRefusesAnExistingFileUnlessOverwriting()
        {
            IAction action = Destination("docs", "secret", false);
            action.AddFile(new SavedFile(Page("one"), "job1"));
            action.DoAction();
            string stored = Path.Combine(server.Root, "docs", "job1", "page.txt");
            Assert.Equal("one", File.ReadAllText(stored));

            // A second upload of the same name without overwrite must fail with the module's
            // "SameFileNameExists" text and leave the stored file as it was.
            action = Destination("docs", "secret", false);
            action.AddFile(new SavedFile(Page("two"), "job1"));
            ActionException error = Assert.Throws<ActionException>(() => action.DoAction());
            Assert.Equal(new System.Resources.ResourceManager("SharePointAction.ResourceStrings", plugin.Module).GetString("SameFileNameExists"), error.Message);
            Assert.Equal("one", File.ReadAllText(stored));

            action = Destination("docs", "secret", true);
            action.AddFile(new SavedFile(Page("two"), "job1"));
            action.DoAction();
            Assert.Equal("two", File.ReadAllText(stored));
        }

        [Fact]
        public void WrongCredentialsFail()
        {
            // TestConnection is not part of IAction, so it is called by reflection; with the wrong
            // password it returns false, the upload throws and no "denied" folder appears.
            IAction action = Destination("denied", "wrong", false);
            Assert.False((bool)action.GetType().GetMethod("TestConnection").Invoke(action, null));
            action.AddFile(new SavedFile(Page("one"), "job1"));
            Assert.Throws<ActionException>(() => action.DoAction());
            Assert.False(Directory.Exists(Path.Combine(server.Root, "denied")));
            // An empty folder points the URI at the server root; with the right password the check
            // succeeds.
            action = Destination("", "secret", false);
            Assert.True((bool)action.GetType().GetMethod("TestConnection").Invoke(action, null));
            // With no address set, the check fails too.
            Plugin.Set(action, "TargetUri", null);
            Assert.False((bool)action.GetType().GetMethod("TestConnection").Invoke(action, null));
        }

        [Fact]
        public void SettingsRoundTripAndOlderFilesKeepTheirNewId()
        {
            IAction action = Destination("docs", "secret", true);
            action.Id = Guid.NewGuid();
            action.Name = "Team site";
            string file = Path.GetTempFileName();
            action.Save(file);
            // The password must not appear in the saved text, though loading gives it back.
            Assert.DoesNotContain("secret", File.ReadAllText(file));
            IAction loaded = plugin.Factory.Create(plugin.TypeId, file);
            Assert.Equal(action.Id, loaded.Id);
            Assert.Equal("Team site", loaded.Name);
            Assert.Equal("secret", Plugin.Get(loaded, "Password"));
            Assert.Equal(true, Plugin.Get(loaded, "OverwriteFile"));
            Assert.Equal(Plugin.Get(action, "TargetUri"), Plugin.Get(loaded, "TargetUri"));

            // Marking the file as version 0.9 makes the factory load it differently: no Name and a
            // different Id, while UserName and TargetUri are still read.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Version>1.0</Version>", "<Version>0.9</Version>"));
            IAction older = plugin.Factory.Create(plugin.TypeId, file);
            Assert.Null(older.Name);
            Assert.NotEqual(action.Id, older.Id);
            Assert.Equal("scan", Plugin.Get(older, "UserName"));
            Assert.Equal(Plugin.Get(action, "TargetUri"), Plugin.Get(older, "TargetUri"));
        }
    }
}
