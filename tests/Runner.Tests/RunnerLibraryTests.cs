/*
 * The runner library's own jobs, each through its public calls: ImageDatabase (pages of
 * image files and a PDF, thumbnails, resolutions, sort and move), JobChannel between two processes,
 * AppGlobalSettings saved and loaded, and the file-name prompt deciding a save in FileEncodeManager.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DocumentCapture;
using DocumentCapture.Core;
using DocumentCaptureCore;
using Xunit;

namespace Runner.Tests
{
    public class RunnerLibraryTests
    {
        /// <summary>
        /// Each call gives a new folder under the temp path, named by a fresh GUID, so tests and
        /// theory cases never share files.
        /// </summary>
        private static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "runner-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void SaveImage(string file, int width, int height, ImageFormat format)
        {
            // Nothing is drawn; only the size and format of the saved file matter to the tests
            // that use it.
            using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format24bppRgb))
            {
                bitmap.Save(file, format);
            }
        }

        /// <summary>
        /// A PDF of blank pages with the given sizes in points (1/72 inch).
        /// </summary>
        private static void SavePdf(string file, params int[][] pageSizes)
        {
            // Builds a minimal PDF by hand. Object 1 is the catalog, object 2 the page tree and
            // objects 3 onward one page each, followed by a cross-reference table of their byte
            // offsets.
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            // Catalog, page tree and one object per page: with two pages count is 4. The arrays
            // are sized count + 1 so they are indexed by object number from 1, and slot 0 stays
            // unused.
            int count = 2 + pageSizes.Length;
            int[] offsets = new int[count + 1];
            string kids = string.Empty;
            for (int i = 0; i < pageSizes.Length; i++)
            {
                // Builds the references "3 0 R 4 0 R ..." that list every page object as a kid of
                // the page tree.
                kids += (3 + i) + " 0 R ";
            }
            string[] objects = new string[count + 1];
            objects[1] = "<< /Type /Catalog /Pages 2 0 R >>";
            objects[2] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pageSizes.Length + " >>";
            for (int i = 0; i < pageSizes.Length; i++)
            {
                // MediaBox gives width and height in points, so {216, 72} is a 3 by 1 inch page.
                objects[3 + i] = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + pageSizes[i][0] + " " + pageSizes[i][1] + "] >>";
            }
            for (int i = 1; i <= count; i++)
            {
                // Records the offset of object i from the start of the file before writing it.
                // StringBuilder length equals the byte offset because every character is ASCII.
                offsets[i] = pdf.Length;
                pdf.Append(i + " 0 obj " + objects[i] + " endobj\n");
            }
            // Position of the xref keyword, which startxref in the trailer must point to.
            int xref = pdf.Length;
            // A single subsection starting at object 0 with count + 1 entries; entry 0 is the
            // free-list head with generation 65535.
            pdf.Append("xref\n0 " + (count + 1) + "\n0000000000 65535 f \n");
            for (int i = 1; i <= count; i++)
            {
                // Each entry is exactly 20 bytes: a 10-digit offset, a 5-digit generation, "n" and
                // the two-character end of line " \n", as the cross-reference format requires.
                pdf.Append(offsets[i].ToString("D10") + " 00000 n \n");
            }
            pdf.Append("trailer << /Size " + (count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            // ASCII keeps one byte per character, so the recorded offsets match the written file.
            File.WriteAllText(file, pdf.ToString(), Encoding.ASCII);
        }

        [Fact]
        public void ImageDatabaseHoldsFilePagesAndPdfPagesWithThumbnailsResolutionsSortAndMove()
        {
            string dir = NewFolder();
            // 200x100 pixels at 200 dpi across and 100 dpi down (written into the BMP header): 1 inch square.
            string bmp = Path.Combine(dir, "a.bmp");
            // Saved as BMP first; its header is then patched in place below.
            SaveImage(bmp, 200, 100, ImageFormat.Bmp);
            using (FileStream stream = new FileStream(bmp, FileMode.Open))
            {
                // In the BMP info header, the horizontal and vertical resolutions are 32-bit
                // little-endian pixels-per-metre values at byte offsets 38 and 42. 200 dpi is 200
                // / 0.0254 ≈ 7874 and 100 dpi ≈ 3937, and BitConverter writes them low byte first
                // on little-endian hosts.
                stream.Seek(38, SeekOrigin.Begin);
                stream.Write(BitConverter.GetBytes(7874), 0, 4);
                stream.Write(BitConverter.GetBytes(3937), 0, 4);
            }
            SaveImage(Path.Combine(dir, "b.png"), 250, 250, ImageFormat.Png);
            SaveImage(Path.Combine(dir, "c.png"), 384, 96, ImageFormat.Png);
            // Two PDF pages: 108 by 108 points and 216 by 72 points.
            SavePdf(Path.Combine(dir, "d.pdf"), new[] { 108, 108 }, new[] { 216, 72 });

            using (ImageDatabase db = new ImageDatabase())
            {
                foreach (string name in new[] { "a.bmp", "b.png", "c.png", "d.pdf" })
                {
                    // AddImage returns whether the file was taken; the file name is the failure
                    // message.
                    Assert.True(db.AddImage(Path.Combine(dir, name)), name);
                }
                // The three image files give one page each and the PDF gives two, so 5 items;
                // indexes 3 and 4 are the PDF pages in order.
                Assert.Equal(5, db.ItemCount);
                // The third argument is the precision, so resolutions are compared rounded to
                // whole numbers.
                Assert.Equal(200, db.GetResolutionX(0), 0);
                Assert.Equal(100, db.GetResolutionY(0), 0);
                // PDF pages are rendered at 200 dpi: 108 points (1.5 inch) give 300 pixels.
                Assert.Equal(new Size(300, 300), db.GetImageSize(3));
                // 216 by 72 points is 3 by 1 inch, which at 200 dpi is 600 by 200 pixels.
                Assert.Equal(new Size(600, 200), db.GetImageSize(4));
                Assert.Equal(200, db.GetResolutionX(4), 0);
                Assert.Equal(new Size(600, 200), db.GetImage(4).Size);

                Image[] thumbnails = new Image[5];
                for (int i = 0; i < 5; i++)
                {
                    // Kept so the same instances can be checked after the sort and swap below.
                    thumbnails[i] = db.GetCachedThumbnail(i);
                    Assert.NotNull(thumbnails[i]);
                    // Every thumbnail fits within 112 pixels on its longer side.
                    Assert.True(Math.Max(thumbnails[i].Width, thumbnails[i].Height) <= 112);
                }

                // By the longer side in inches: 1 (a), 1.5 (pdf 1), 2.6 (b), 3 (pdf 2), 4 (c).
                db.Sort(ImageSortType.ImageSize, true);
                // The sizes in the ascending order given by the comment above.
                Size[] expected = { new Size(200, 100), new Size(300, 300), new Size(250, 250), new Size(600, 200), new Size(384, 96) };
                for (int i = 0; i < 5; i++)
                {
                    Assert.Equal(expected[i], db.GetImageSize(i));
                }

                // Exchanges the first item (a.bmp) and the last (c.png).
                db.Swap(0, 4);
                Assert.Equal(new Size(384, 96), db.GetImageSize(0));
                Assert.Equal(new Size(200, 100), db.GetImageSize(4));
                // Thumbnails follow their pages.
                Assert.Same(thumbnails[2], db.GetCachedThumbnail(0));
                Assert.Same(thumbnails[0], db.GetCachedThumbnail(4));
            }
        }

        /// <summary>
        /// Asks for memory, as a transform of a large page may, and then copies the page it was given.
        /// </summary>
        private class CopyAfterMemoryRequest : IImageTransform
        {
            /// <summary>
            /// Raised once from DoCommand before the copy is made, with this transform as sender.
            /// </summary>
            public event EventHandler RequestMemory;

            public Image DoCommand(Image img)
            {
                RequestMemory(this, EventArgs.Empty);
                // The result is a new bitmap of the page's size, which the database keeps as page
                // 0.
                return new Bitmap(img);
            }
        }

        [Fact]
        public void PagesOfATemporaryMultiPageFileKeepTheirFileAndTransformsGetTheirPage()
        {
            string pdf = Path.Combine(NewFolder(), "scan.pdf");
            // Pages of 1.5 inch square, 3 by 1 inch and 1 inch square.
            SavePdf(pdf, new[] { 108, 108 }, new[] { 216, 72 }, new[] { 72, 72 });
            using (ImageDatabase db = new ImageDatabase())
            {
                // The second argument marks the file as temporary. The assertions below expect it
                // to be deleted once no page reads from it.
                Assert.True(db.AddImage(pdf, true));
                // Drops the third page, leaving pages 0 and 1 of the file.
                db.RemoveAt(2);
                // The memory request comes in the middle of the transform; page 0 must still come
                // out at its own size afterwards.
                db.DoImageTransform(0, new CopyAfterMemoryRequest());
                Assert.Equal(new Size(300, 300), db.GetImage(0).Size);
                // The file still holds page 2.
                Assert.Equal(new Size(600, 200), db.GetImage(1).Size);
                // Page 0 now holds its own transformed image, so removing page 1 leaves nothing
                // that reads the file, and the next assertion expects it gone.
                db.RemoveAt(1);
                Assert.False(File.Exists(pdf));
            }
        }

        [Fact]
        public void JobChannelStartedHereIsReachedFromASecondProcess()
        {
            // The process id makes the channel name unique to this test run.
            string port = "tests" + Process.GetCurrentProcess().Id;
            JobChannel started = null;
            // Set from the callback, which runs when the second process starts the job.
            ManualResetEvent fired = new ManualResetEvent(false);
            using (JobChannelServer server = new JobChannelServer())
            {
                Assert.True(server.CreateServer(port));
                // Registers a handler under the channel's ipc URI, built from the channel name,
                // the port and the class name. The handler keeps the JobChannel it is called with
                // and signals the event.
                ChannelMethods.AddMethod("ipc://" + JobChannel.ChennelName + "_" + port + "/" + JobChannel.ClassName, delegate(object sender, EventArgs e)
                {
                    started = (JobChannel)sender;
                    fired.Set();
                });

                // Runs this same test assembly under mono with "channel-client <port>", which
                // enters Program.Main below; its standard output carries the answers.
                ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + typeof(RunnerLibraryTests).Assembly.Location + "\" channel-client " + port);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                using (Process client = Process.Start(info))
                {
                    // Reading asynchronously before waiting keeps a full output pipe from blocking
                    // the child while the test waits for it to exit.
                    System.Threading.Tasks.Task<string> output = client.StandardOutput.ReadToEndAsync();
                    Assert.True(client.WaitForExit(60000));
                    // The first TryConnect, made before the board is marked running, gives False;
                    // the second gives True.
                    Assert.Equal("False True", output.Result.Trim());
                }
                // Start ran here, on the board the other process wrote to.
                Assert.True(fired.WaitOne(10000));
                // The values the child wrote on the board are seen on the JobChannel the handler
                // received here.
                Assert.True(started.IsRunning);
                Assert.Equal("Scanner 1", started.CurrentDevice);
            }
        }

        [Fact]
        public void AppGlobalSettingsSavedAreTheSettingsLoaded()
        {
            // The old value is kept and restored in the finally block.
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Under Mono the per-user application data folder follows XDG_CONFIG_HOME. Any
            // settings file kept there therefore goes to a fresh empty folder instead of the
            // user's own.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", NewFolder());
            try
            {
                AppGlobalSettings settings = new AppGlobalSettings();
                settings.ShouldOutputLog = true;
                settings.LogLocationMode = 1;
                settings.CustomLogFolder = "/tmp/logs";
                settings.LogFileName = "scan.csv";
                settings.LastSelectedScanner = "Scanner 1";
                settings.WindowWidth = 640;
                settings.ScanToolbarVisible = false;
                // The nested option values must survive the round trip as well as the plain
                // fields.
                settings.ActionOptions["FTP"] = new ActionOption { Visible = false, OrderHint = 3 };
                // SaveToXmlFile and LoadFromXmlFile are static and work through Instance, so the
                // settings are installed there first.
                AppGlobalSettings.Instance = settings;
                AppGlobalSettings.SaveToXmlFile();

                // Cleared so that Instance after loading can only be the object LoadFromXmlFile
                // built, which NotSame checks.
                AppGlobalSettings.Instance = null;
                AppGlobalSettings.LoadFromXmlFile();
                AppGlobalSettings loaded = AppGlobalSettings.Instance;
                Assert.NotSame(settings, loaded);
                Assert.True(loaded.ShouldOutputLog);
                Assert.Equal(1, loaded.LogLocationMode);
                Assert.Equal("/tmp/logs", loaded.CustomLogFolder);
                Assert.Equal("scan.csv", loaded.LogFileName);
                Assert.Equal("Scanner 1", loaded.LastSelectedScanner);
                Assert.Equal(640, loaded.WindowWidth);
                Assert.False(loaded.ScanToolbarVisible);
                Assert.False(loaded.ActionOptions["FTP"].Visible);
                Assert.Equal(3, loaded.ActionOptions["FTP"].OrderHint);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
                // Reset so later tests don't pick up these settings.
                AppGlobalSettings.Instance = null;
            }
        }

        /// <summary>
        /// scan1.jpg to scan9.jpg exist, so the one-digit counter runs out on the first page and,
        /// with no delegate given, the prompt decides: a suffix counter, overwriting scan1, or no file.
        /// </summary>
        [Theory]
        [InlineData("addCounterRadio", "scan9_0001.jpg")]
        [InlineData("overwriteRadio", "scan1.jpg")]
        [InlineData("dontSaveRadio", null)]
        public void FileNamePromptChoiceDecidesTheSaveWhenTheCounterRunsOut(string choice, string savedName)
        {
            string source = NewFolder();
            string target = NewFolder();
            SaveImage(Path.Combine(source, "page.png"), 64, 64, ImageFormat.Png);
            for (int i = 1; i <= 9; i++)
            {
                // Takes every name that a one-digit counter starting at 1 can give.
                File.WriteAllText(Path.Combine(target, "scan" + i + ".jpg"), "old");
            }
            SaveSetting setting = new SaveSetting();
            setting.Format = SaveFormat.JPEG;
            setting.TargetFolderIndex = TargetFolderIndex.Custom;
            setting.TargetFolder = target;
            setting.FileNamingScheme = new FileNamingScheme();
            // Each file name is "scan" followed by a one-digit counter starting at 1.
            setting.FileNamingScheme.Add(new FixedStringCharacterNamingItem("scan", false, false));
            setting.FileNamingScheme.Add(new CounterCharacterNamingItem(1, 1));

            bool answered = false;
            // A Windows Forms timer ticks on this thread's message loop. While Save shows the
            // prompt, the dialog's loop runs the ticks, which find the visible prompt and click
            // the chosen option and OK.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms)
                {
                    if (form is FileNamePromptForm && form.Visible)
                    {
                        ((RadioButton)form.Controls[choice]).PerformClick();
                        ((Button)form.Controls["okButton"]).PerformClick();
                        // Checked after Save to prove the prompt really appeared and was answered.
                        answered = true;
                        // Stopped so later ticks don't touch other forms.
                        timer.Stop();
                        return;
                    }
                }
            };
            timer.Start();

            using (ImageDatabase db = new ImageDatabase())
            {
                Assert.True(db.AddImage(Path.Combine(source, "page.png")));
                FileEncodeManager manager = new FileEncodeManager();
                manager.AddSourceFile(db.GetImageFile(0));
                // Returns only after the prompt is answered, because the timer's clicks happen
                // inside this call.
                manager.Save(setting, null);
                // Stops the timer in any case, including when no prompt was shown.
                timer.Stop();

                Assert.True(answered);
                string[] saved = new System.Collections.Generic.List<string>(manager.ResultFiles).ToArray();
                if (savedName == null)
                {
                    Assert.Empty(saved);
                    // Nothing new was written, and the nine old files remain.
                    Assert.Equal(9, Directory.GetFiles(target).Length);
                }
                else
                {
                    Assert.Equal(new[] { Path.Combine(target, savedName) }, saved);
                    // The file holds new image data, not the "old" text, so the page was really
                    // written under that name.
                    Assert.NotEqual("old", File.ReadAllText(saved[0]));
                }
            }
        }
    }

    /// <summary>
    /// Entry point of the test assembly, used when the JobChannel test starts it as a second
    /// process.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// "channel-client &lt;port&gt;": the second process of the JobChannel test. It asks whether a
        /// job runs, marks one running on the board, asks again, prints both answers and starts the
        /// job in the first process.
        /// </summary>
        public static int Main(string[] args)
        {
            // Any other arguments return 1 without doing anything.
            if (args.Length == 2 && args[0] == "channel-client")
            {
                using (JobChannelClient client = new JobChannelClient())
                {
                    bool before = client.TryConnect(args[1]);
                    // The board for the port, shared with the first process, which sees the values
                    // set here.
                    JobChannel board = JobChannel.CreateObject(args[1]);
                    board.IsRunning = true;
                    board.CurrentDevice = "Scanner 1";
                    bool after = client.TryConnect(args[1]);
                    Console.WriteLine(before + " " + after);
                    // Start runs the handler registered in the first process, which signals the
                    // event there.
                    board.Start();
                }
                return 0;
            }
            return 1;
        }
    }
}
