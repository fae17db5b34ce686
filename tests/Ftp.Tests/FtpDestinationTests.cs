/*
 * Uploads files to a local FTP server through the FTP destination action and checks what lands
 * under the server's root. One FtpServer fixture is shared by all tests of the class, so every
 * test writes under the same root and keeps to its own file or subfolder names. CreateAction
 * creates the action from the template, saves it, and loads the saved file again, so each test
 * runs the reloaded action. Files to upload are written to fresh temporary folders and handed over
 * as SavedFile items carrying their subfolder.
 */
using System;
using System.IO;
using System.Resources;
using DocumentCapture.Core;
using Mivolix.Action;
using Mivolix.Action.Ftp;
using Xunit;

namespace Ftp.Tests
{
    public class FtpDestinationTests : IClassFixture<FtpServer>
    {
        /// <summary>
        /// This is the folder of the test assembly, found from its CodeBase URI; the Definitions
        /// files are looked up under it.
        /// </summary>
        public static readonly string OutDir = Path.GetDirectoryName(new Uri(typeof(FtpDestinationTests).Assembly.CodeBase).LocalPath);
        private readonly FtpServer server;

        public FtpDestinationTests(FtpServer server)
        {
            this.server = server;
        }

        public static Guid TypeId
        {
            get
            {
                IniDocument adi = new IniDocument();
                adi.Load(Path.Combine(OutDir, "Definitions", "FTP.adi"));
                // The type id is the "TypeId" value in the "Launch" section of FTP.adi; an empty
                // or missing value makes the Guid constructor throw.
                return new Guid(adi.GetValueAsString("Launch", "TypeId", string.Empty));
            }
        }

        /// <summary>
        /// As the server makes a destination (from the template, then saved) and the runner loads it.
        /// </summary>
        private FtpActionImpl CreateAction(string password, bool overwrite)
        {
            ActionFactory factory = new ActionFactory();
            FtpActionImpl action = (FtpActionImpl)factory.Create(TypeId, Path.Combine(OutDir, "Definitions", "templates", "FTP.xml"));
            action.DestinationUri = server.Uri;
            action.UserName = "scan";
            action.Password = password;
            action.OverwriteFie = overwrite;
            // The action is saved under its Id in a fresh temp folder and then created again from
            // that file, so the test uses what Save wrote and Create read back.
            string saved = Path.Combine(FtpServer.TempDir(), action.Id + ".xml");
            action.Save(saved);
            return (FtpActionImpl)factory.Create(TypeId, saved);
        }

        private static string NewFile(string name, string text)
        {
            // A fresh temp folder per call lets two uploads use the same file name, such as c.jpg,
            // without one overwriting the other's source.
            string path = Path.Combine(FtpServer.TempDir(), name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void DoAction_PutsTheFilesInTheirSubfolders()
        {
            FtpActionImpl action = CreateAction("secret", false);
            action.AddFile(new SavedFile(NewFile("a.jpg", "first"), "job1"));
            action.AddFile(new SavedFile(NewFile("b.jpg", "second"), null));
            // A null subfolder puts b.jpg at the root, while a nested relative path ends up as
            // folders job3/2026/12 under the root.
            action.AddFile(new SavedFile(NewFile("c.jpg", "third"), Path.Combine("job3", "2026", "12")));
            action.DoAction();
            Assert.Equal("first", File.ReadAllText(Path.Combine(server.Root, "job1", "a.jpg")));
            Assert.Equal("second", File.ReadAllText(Path.Combine(server.Root, "b.jpg")));
            Assert.Equal("third", File.ReadAllText(Path.Combine(server.Root, "job3", "2026", "12", "c.jpg")));
        }

        [Fact]
        public void ExistingFile_FailsWithOverwriteOff_IsReplacedWithOverwriteOn()
        {
            // The target already exists before the upload, so with overwrite off the upload must
            // fail.
            Directory.CreateDirectory(Path.Combine(server.Root, "job2"));
            File.WriteAllText(Path.Combine(server.Root, "job2", "c.jpg"), "old");
            FtpActionImpl action = CreateAction("secret", false);
            action.AddFile(new SavedFile(NewFile("c.jpg", "new"), "job2"));
            ActionException e = Assert.Throws<ActionException>(() => action.DoAction());
            // The inner exception carries the action's ERR_FILE_EXISTS message, read from its own
            // resources so the check follows the resource text.
            Assert.Equal(new ResourceManager("FtpAction.Properties.Resources", typeof(FtpActionImpl).Assembly).GetString("ERR_FILE_EXISTS"), e.InnerException.Message);
            // The refused upload leaves the old content in place.
            Assert.Equal("old", File.ReadAllText(Path.Combine(server.Root, "job2", "c.jpg")));

            // A second action, with overwrite on, uploads the same name into the same subfolder
            // and replaces the file.
            action = CreateAction("secret", true);
            action.AddFile(new SavedFile(NewFile("c.jpg", "new"), "job2"));
            action.DoAction();
            Assert.Equal("new", File.ReadAllText(Path.Combine(server.Root, "job2", "c.jpg")));
        }

        [Fact]
        public void WrongPassword_FailsTheUpload()
        {
            // The fixture's user accepts only "secret", so the login fails and no file reaches the
            // root.
            FtpActionImpl action = CreateAction("wrong", true);
            action.AddFile(new SavedFile(NewFile("d.jpg", "x"), null));
            Assert.Throws<ActionException>(() => action.DoAction());
            Assert.False(File.Exists(Path.Combine(server.Root, "d.jpg")));
        }
    }
}
