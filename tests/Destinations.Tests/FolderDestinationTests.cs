/*
 * Tests the folder destination plug-in: it copies a saved file into that file's relative
 * subfolder, refuses to replace an existing copy until OverwriteFile is set, and saves and reloads
 * its settings with the password kept out of the saved text.
 */
using System.IO;
using Mivolix.Action;
using Xunit;

namespace Destinations.Tests
{
    public class FolderDestinationTests
    {
        private readonly Plugin plugin = new Plugin("OpenFolder.adi");

        [Fact]
        public void CopiesIntoTheSubfolderAndOverwritesOnlyWhenSet()
        {
            // Source and target sit in separate new temporary folders.
            string source = Path.Combine(Plugin.TempDir(), "page.txt");
            File.WriteAllText(source, "one");
            string target = Path.Combine(Plugin.TempDir(), "out");
            IAction action = plugin.FromTemplate("Folder");
            Plugin.Set(action, "TargetFolder", target);
            action.AddFile(new SavedFile(source, "job1"));
            action.DoAction();
            Assert.Equal("one", File.ReadAllText(Path.Combine(target, "job1", "page.txt")));

            File.WriteAllText(source, "two");
            // Rerunning onto the existing copy without OverwriteFile must throw an error whose
            // message starts with the module's "ErrorConnectNetworkDrive" text, leaving the first
            // copy unchanged.
            ActionException error = Assert.Throws<ActionException>(() => action.DoAction());
            Assert.StartsWith(new System.Resources.ResourceManager("OpenFolderAction.StringResources", plugin.Module).GetString("ErrorConnectNetworkDrive"), error.Message);
            Assert.Equal("one", File.ReadAllText(Path.Combine(target, "job1", "page.txt")));

            // The same action, now allowed to overwrite, replaces the copy with the new text.
            Plugin.Set(action, "OverwriteFile", true);
            action.DoAction();
            Assert.Equal("two", File.ReadAllText(Path.Combine(target, "job1", "page.txt")));
        }

        [Fact]
        public void SettingsRoundTripWithTheEncodedPassword()
        {
            IAction action = plugin.FromTemplate("Folder");
            Assert.NotEqual(new System.Guid("893E1127-852A-4032-977B-3DD51C30B294"), action.TypeId);
            action.Id = System.Guid.NewGuid();
            action.Name = "Scans";
            Plugin.Set(action, "TargetFolder", "/srv/scans");
            Plugin.Set(action, "UserName", "scanner");
            Plugin.Set(action, "Password", "pa55word");
            Plugin.Set(action, "OverwriteFile", true);
            string file = Path.GetTempFileName();
            action.Save(file);
            // The saved text must not hold the plain password, yet loading it through the factory
            // gives it back, along with Id, Name and the other settings.
            Assert.DoesNotContain("pa55word", File.ReadAllText(file));

            IAction loaded = plugin.Factory.Create(plugin.TypeId, file);
            Assert.Equal(action.Id, loaded.Id);
            Assert.Equal("Scans", loaded.Name);
            Assert.Equal("/srv/scans", Plugin.Get(loaded, "TargetFolder"));
            Assert.Equal("scanner", Plugin.Get(loaded, "UserName"));
            Assert.Equal("pa55word", Plugin.Get(loaded, "Password"));
            Assert.Equal(true, Plugin.Get(loaded, "OverwriteFile"));
        }
    }
}
