/*
 * Saving scanned pages as files (JPEG, BMP, TIFF, multi-page TIFF, PDF) through the runner's
 * FileEncodeManager and the encoders of ImageEncoder.dll, with the per-format settings a job
 * stores, and reading PDF pages back through PDFDecoder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using DocumentCapture;
using DocumentCapture.Core;
using Mivolix.Imaging.IO;
using Mivolix.IO.Imaging;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Imaging.Tests
{
    public class ImagingTests : IDisposable
    {
        /// <summary>
        /// The folder is unique to this instance, and xUnit makes a new instance per test, so each
        /// test writes to its own folder; Dispose deletes it with everything inside.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "imaging-tests-" + Guid.NewGuid().ToString("N"));

        public ImagingTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A scanned page as the runner's image database hands it out.
        /// </summary>
        private class Page : IImageFile
        {
            private readonly Bitmap bitmap;

            public Page(Bitmap bitmap)
            {
                this.bitmap = bitmap;
            }

            /// <summary>
            /// A page has no file name and no properties, so the encoders have only the bitmap to
            /// work from.
            /// </summary>
            public string FileName
            {
                get { return null; }
            }

            public Bitmap GetBitmap()
            {
                return bitmap;
            }

            public object GetProperty(string name)
            {
                return null;
            }
        }

        private static Bitmap ColourPage(Color colour)
        {
            // The page is 170 x 220 px at 100 dpi; the black ellipse spans 40..120 x 40..160 px,
            // so pixels near the corners keep the fill colour.
            Bitmap bitmap = new Bitmap(170, 220, PixelFormat.Format24bppRgb);
            bitmap.SetResolution(100, 100);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(colour);
                g.FillEllipse(Brushes.Black, 40, 40, 80, 120);
            }
            return bitmap;
        }

        private static Bitmap BlackAndWhitePage()
        {
            // This is a 1bpp indexed page, which the TIFF checks expect to be saved as black and
            // white. The first half of the bytes get 0xF0, four set and four clear bits each, and
            // the second half stays all zero bits.
            Bitmap bitmap = new Bitmap(170, 220, PixelFormat.Format1bppIndexed);
            bitmap.SetResolution(100, 100);
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, 170, 220), ImageLockMode.WriteOnly, PixelFormat.Format1bppIndexed);
            byte[] bits = new byte[data.Stride * 220];
            for (int i = 0; i < bits.Length / 2; i++)
            {
                bits[i] = 0xF0;
            }
            // The buffer is Stride * 220 bytes, the full size of the locked region, so one Copy
            // fills every row, including any padding at the row ends.
            System.Runtime.InteropServices.Marshal.Copy(bits, 0, data.Scan0, bits.Length);
            bitmap.UnlockBits(data);
            return bitmap;
        }

        private SaveSetting Setting(SaveFormat format)
        {
            // Every save goes to the test's folder, with names built from the fixed text "scan"
            // followed by a counter item.
            SaveSetting setting = new SaveSetting();
            setting.Format = format;
            setting.TargetFolderIndex = TargetFolderIndex.Custom;
            setting.TargetFolder = folder;
            setting.FileNamingScheme = new FileNamingScheme();
            setting.FileNamingScheme.Add(new FixedStringCharacterNamingItem("scan", false, false));
            setting.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
            return setting;
        }

        private List<string> Save(SaveSetting setting, params Bitmap[] pages)
        {
            FileEncodeManager manager = new FileEncodeManager();
            foreach (Bitmap page in pages)
            {
                manager.AddSourceFile(new Page(page));
            }
            // Counter mode is passed for file name creation; ResultFiles lists the files written,
            // and the tests index the name-sorted list as page order.
            manager.Save(setting, () => DocumentCaptureCore.FileNameCreationMode.Counter);
            return manager.ResultFiles.OrderBy(f => f).ToList();
        }

        private static int TiffCompression(string file)
        {
            using (Image image = Image.FromFile(file))
            {
                // Tag 0x0103 is the TIFF Compression tag; its value is read as a 16-bit integer
                // from the first two bytes.
                return BitConverter.ToUInt16(image.GetPropertyItem(0x0103).Value, 0);
            }
        }

        [Fact]
        public void EachFormatWritesItsFilesWithAllPages()
        {
            Bitmap[] pages = { ColourPage(Color.Red), ColourPage(Color.Lime), ColourPage(Color.Blue) };

            // Single-page formats write one file per page, each with the format's extension and
            // the page's pixel size.
            foreach (SaveFormat single in new[] { SaveFormat.JPEG, SaveFormat.BMP, SaveFormat.TIFF })
            {
                List<string> files = Save(Setting(single), pages);
                Assert.Equal(3, files.Count);
                foreach (string file in files)
                {
                    Assert.Equal(SaveSetting.GetFileExtension(single), Path.GetExtension(file));
                    using (Image image = Image.FromFile(file))
                    {
                        Assert.Equal(new Size(170, 220), image.Size);
                    }
                }
            }

            // A 200 dpi scan comes as 7874 px/m (199.9996 dpi); JPEG and BMP files keep 200 dpi
            // (libgdiplus reads no BMP resolution: its header holds pixels per metre at 38 and 42).
            Bitmap scanned = ColourPage(Color.Red);
            scanned.SetResolution(7874 * 0.0254f, 7874 * 0.0254f);
            using (Image image = Image.FromFile(Assert.Single(Save(Setting(SaveFormat.JPEG), scanned))))
            {
                Assert.Equal(new[] { 200f, 200f }, new[] { image.HorizontalResolution, image.VerticalResolution });
            }
            byte[] bmp = File.ReadAllBytes(Assert.Single(Save(Setting(SaveFormat.BMP), scanned)));
            // Offsets 38 and 42 hold Int32 pixels per metre; multiplied by 0.0254 and rounded, any
            // stored value from 7855 to 7893 passes as 200.
            Assert.Equal(new[] { 200, 200 }, new[] { 38, 42 }.Select(at => (int)Math.Round(BitConverter.ToInt32(bmp, at) * 0.0254)));

            // Multi-page TIFF puts all three pages in one file, as three frames.
            List<string> tiff = Save(Setting(SaveFormat.MultiTiff), pages);
            Assert.Single(tiff);
            using (Image image = Image.FromFile(tiff[0]))
            {
                Assert.Equal(3, image.GetFrameCount(FrameDimension.Page));
            }

            List<string> pdf = Save(Setting(SaveFormat.PDF), pages);
            Assert.Equal(".pdf", Path.GetExtension(Assert.Single(pdf)));
            // The PDF is read back through PDFDecoder, and its page count must match the three
            // pages saved.
            PDFDecoder decoder = new PDFDecoder();
            decoder.ReadFile(pdf[0]);
            Assert.Equal(3, decoder.PageCount);
            // Page 2 (green) comes back at 200 dpi from a 100 dpi image: twice the size.
            using (IPdfPage page = decoder.GetImage(1))
            {
                Assert.Equal(new Size(340, 440), page.Bitmap.Size);
                Color corner = page.Bitmap.GetPixel(10, 10);
                // The bounds are loose rather than exact Lime (0, 255, 0), and the pixel is shown
                // in the failure message.
                Assert.True(corner.G > 200 && corner.R < 60 && corner.B < 60, corner.ToString());
            }
        }

        [Fact]
        public void FormatSettingsAreHonoured()
        {
            Bitmap colour = ColourPage(Color.Orange);
            Bitmap blackAndWhite = BlackAndWhitePage();

            SaveSetting jpeg = Setting(SaveFormat.JPEG);
            // Quality is set as a string through FileFormatSettings; quality 5 must give less than
            // half the file size of quality 100.
            jpeg.FileFormatSettings.SetData(SaveFormat.JPEG, "Quality", "5");
            long low = new FileInfo(Save(jpeg, colour)[0]).Length;
            jpeg.FileFormatSettings.SetData(SaveFormat.JPEG, "Quality", "100");
            long high = new FileInfo(Save(jpeg, colour)[0]).Length;
            Assert.True(low * 2 < high, low + " vs " + high);

            // MMR (2) is CCITT group 4 (tag value 4), MH (1) group 3 (3); colour pages use LZW (5).
            SaveSetting tiff = Setting(SaveFormat.TIFF);
            tiff.FileFormatSettings.SetData(SaveFormat.TIFF, "BWCompression", "2");
            // The files sort in the order the pages were given, so files[0] is the black-and-white
            // page and files[1] the colour one.
            List<string> files = Save(tiff, blackAndWhite, colour);
            Assert.Equal(4, TiffCompression(files[0]));
            Assert.Equal(5, TiffCompression(files[1]));
            tiff.FileFormatSettings.SetData(SaveFormat.TIFF, "BWCompression", "1");
            Assert.Equal(3, TiffCompression(Save(tiff, blackAndWhite)[0]));

            SaveSetting pdf = Setting(SaveFormat.PDF);
            // The PDF is read as text to search for filter names in its stream dictionaries; by
            // default the colour page is stored with /DCTDecode.
            string dct = File.ReadAllText(Save(pdf, colour)[0]);
            Assert.Contains("/DCTDecode", dct);
            pdf.FileFormatSettings.SetData(SaveFormat.PDF, "CompressionLevel", "8");
            // With compression level 8 the colour page is stored with /FlateDecode, and no
            // /DCTDecode stream remains.
            string flate = File.ReadAllText(Save(pdf, colour)[0]);
            Assert.DoesNotContain("/DCTDecode", flate);
            Assert.Contains("/FlateDecode", flate);

            // Without "CreateAll", a file holds at most MaxPageNumber pages.
            pdf.FileFormatSettings.SetData(SaveFormat.PDF, "CreateAll", "False");
            pdf.FileFormatSettings.SetData(SaveFormat.PDF, "MaxPageNumber", "2");
            // Three pages with at most two per file give one file of two pages, then one of a
            // single page, in name order.
            Assert.Equal(new[] { 2, 1 }, Save(pdf, colour, colour, colour).Select(PageCount).ToArray());
        }

        private static int PageCount(string pdf)
        {
            PDFDecoder decoder = new PDFDecoder();
            decoder.ReadFile(pdf);
            return decoder.PageCount;
        }

        [Fact]
        public void PdfOpenPasswordIsNeededToOpen()
        {
            SaveSetting pdf = Setting(SaveFormat.PDF);
            // The job stores the password DES-encrypted; the encoder gets it back in plain form.
            pdf.FileFormatSettings.SetData(SaveFormat.PDF, "OpenEncryptPassword", "open-sesame");
            // The owner password and IsDenyPrint set the permissions; the checks below read only
            // the print permission.
            pdf.FileFormatSettings.SetData(SaveFormat.PDF, "PrivilegesEncryptPassword", "owner");
            pdf.FileFormatSettings.SetData(SaveFormat.PDF, "IsDenyPrint", "True");
            string file = Save(pdf, ColourPage(Color.Red), BlackAndWhitePage())[0];

            // Without the password, PDFDecoder fails with IOException and PdfSharp with some
            // exception; with it, both pages open and printing is not permitted.
            Assert.Throws<IOException>(() => new PDFDecoder().ReadFile(file));
            Assert.ThrowsAny<Exception>(() => PdfReader.Open(file, PdfDocumentOpenMode.Import));
            using (PdfDocument document = PdfReader.Open(file, "open-sesame", PdfDocumentOpenMode.Import))
            {
                Assert.Equal(2, document.PageCount);
                Assert.False(document.SecuritySettings.PermitPrint);
            }
        }

        [Fact]
        public void SkipsUnnamedFilesAndReportsDiskFull()
        {
            // The encoder is used directly, without FileEncodeManager: names come from an
            // IFileNameGenerator per page index, and each written file is reported to an
            // IFileNameStore.
            IFileEncoder encoder = new FileEncoderFactory().CreateEncoder(FileType.Jpeg);
            encoder.AddFile(new Page(ColourPage(Color.Red)));
            encoder.AddFile(new Page(ColourPage(Color.Blue)));
            List<string> stored = new List<string>();
            List<int> progress = new List<int>();
            encoder.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
            // An empty name skips the file.
            encoder.Save(new Names(i => i == 0 ? "" : Path.Combine(folder, "second")), new Store(stored));
            // The second page is stored under the given name plus ".jpg"; the first page, named
            // "", leaves no entry.
            Assert.Equal(new[] { Path.Combine(folder, "second.jpg") }, stored);
            // Progress still ends at 100 even though one page was skipped.
            Assert.Equal(100, progress.Last());

            // A write that runs out of space ends as IOException "Disk Full".
            string full = Path.Combine(folder, "full");
            // ln makes full.jpg a link to /dev/full, where every write fails with no space left;
            // WaitForExit makes sure the link exists before Save runs.
            using (System.Diagnostics.Process ln = System.Diagnostics.Process.Start("ln", "-s /dev/full " + full + ".jpg"))
            {
                ln.WaitForExit();
            }
            // No pages are added again: this Save runs over the two pages added earlier, and the
            // generator names every page "full".
            IOException error = Assert.Throws<IOException>(() => encoder.Save(new Names(i => full), new Store(stored)));
            // The error's Source, not its Message, carries "Disk Full".
            Assert.Equal("Disk Full", error.Source);
        }

        private class Names : IFileNameGenerator
        {
            private readonly Func<int, string> name;

            public Names(Func<int, string> name)
            {
                this.name = name;
            }

            public string CreateFileName(int pageIndex)
            {
                return name(pageIndex);
            }
        }

        private class Store : IFileNameStore
        {
            private readonly List<string> names;

            public Store(List<string> names)
            {
                this.names = names;
            }

            public void AddFileName(string fileName)
            {
                names.Add(fileName);
            }
        }
    }
}
