/*
 * Job separation in a job run through the running service: the separation setting and naming
 * scheme go through SaveJob into the job's files, JobRunner.exe separates the scanned pages (barcode,
 * blank page, every N pages, OCR) and saves one multi-page TIFF per document, named by the barcode
 * or the recognised text, into a folder destination.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using DcpServer;
using Core = DocumentCapture.Core;
using Xunit;
using ZXing;

namespace Separation.Tests
{
    /// <summary>
    /// One scanner and one folder destination for the class.
    /// </summary>
    public class ScannerFixture : Service.Tests.ScannerWithFolder
    {
        public const string Address = "127.0.0.63";

        public ScannerFixture() : base(Address, "separation-tests", "separated")
        {
        }
    }

    public class SeparationTests : IClassFixture<ScannerFixture>, IDisposable
    {
        private readonly ScannerFixture f;

        public SeparationTests(ScannerFixture fixture)
        {
            f = fixture;
        }

        public void Dispose()
        {
            Array.ForEach(Directory.GetFiles(ScannerFixture.Input, "separation-*"), File.Delete);
            if (Directory.Exists(f.Output))
            {
                Directory.Delete(f.Output, true);
            }
        }

        /// <summary>
        /// A multi-page TIFF job at 200 dpi, files named "doc" and a 2-digit counter from 1.
        /// </summary>
        private JobInfo Job(JobSeparationType type, Action<JobSeparationSetting> separation, Action<FileNameSetting> naming)
        {
            JobInfo job = f.Jobs.CreateJob(f.Scanner.Id);
            job.Name = type + " separation";
            job.DestinationTypeId = f.FolderType;
            job.DestinationId = f.Folder;
            job.ScanSettings.Resolution = 200;
            job.SaveSettings.FileFormat = Core.SaveFormat.MultiTiff;
            job.SaveSettings.NameSettings.FileNameType = FileNameType.Prefix;
            job.SaveSettings.NameSettings.FilePrefix = "doc";
            job.SaveSettings.NameSettings.UseDateTime = false;
            job.SaveSettings.NameSettings.CounterDigit = 2;
            job.SaveSettings.JobSeparationSettings = new JobSeparationSetting { UseJobSeparation = true, JobSeparationType = type };
            separation(job.SaveSettings.JobSeparationSettings);
            naming(job.SaveSettings.NameSettings);
            f.Jobs.SaveJob(f.Scanner.Id, job);
            return job;
        }

        /// <summary>
        /// Scans the pages with the job; gives each file saved (path under the destination folder)
        /// with its page count.
        /// </summary>
        private string[] Run(JobInfo job, params Bitmap[] pages)
        {
            Dispose();
            for (int i = 0; i < pages.Length; i++)
            {
                pages[i].Save(Path.Combine(ScannerFixture.Input, "separation-" + i + ".png"), ImageFormat.Png);
            }
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "DCPS", "Scanners", f.Scanner.Id.ToString(), "Logs", "scanner.log");
            Func<string[][]> ends = () => (File.Exists(log) ? File.ReadAllLines(log) : new string[0]).Select(l => l.Split('\t'))
                .Where(e => e[5] == job.Id.ToString("N") && e[2] != "32769").ToArray();
            int before = ends().Length;
            Assert.Equal(0, f.Jobs.ExecuteJob(f.Scanner.Id, job.Id, ScannerFixture.Address, string.Empty));
            Stopwatch watch = Stopwatch.StartNew();
            while (ends().Length == before && watch.Elapsed.TotalSeconds < 90)
            {
                Thread.Sleep(250);
            }
            // Ended well (0x8004), with no error.
            Assert.Equal(new[] { "32772", "\"\"" }, ends().Skip(before).Select(e => new[] { e[2], e[9] }).Single());
            return Directory.GetFiles(f.Output, "*", SearchOption.AllDirectories).OrderBy(n => n, StringComparer.Ordinal).Select(file =>
            {
                using (Image image = Image.FromFile(file))
                {
                    return file.Substring(f.Output.Length + 1) + ":" + image.GetFrameCount(FrameDimension.Page);
                }
            }).ToArray();
        }

        // Pages are 4.25 x 5.5 in at 200 dpi; an ordinary page has a bar at 3.5 in, a blank one nothing.
        private static Bitmap Page(bool blank = false)
        {
            Bitmap page = new Bitmap(850, 1100);
            using (Graphics g = Graphics.FromImage(page))
            {
                g.Clear(Color.White);
                if (!blank)
                {
                    g.FillRectangle(Brushes.Black, 100, 700, 500, 40);
                }
            }
            return page;
        }

        // An ordinary page with a CODE128 barcode in its top inch.
        private static Bitmap Barcode(string value)
        {
            Bitmap page = Page();
            using (Bitmap code = new BarcodeWriter { Format = BarcodeFormat.CODE_128 }.Write(value))
            using (Graphics g = Graphics.FromImage(page))
            {
                g.DrawImage(code, 60, 40, 500, 120);
            }
            return page;
        }

        // An ordinary page with large printed text in its top inch, and more at 2 in.
        private static Bitmap Text(string top, string below)
        {
            Bitmap page = Page();
            using (Graphics g = Graphics.FromImage(page))
            using (Font font = new Font(FontFamily.GenericSansSerif, 36, FontStyle.Bold))
            {
                g.DrawString(top, font, Brushes.Black, 60, 50);
                g.DrawString(below, font, Brushes.Black, 60, 400);
            }
            return page;
        }

        [Fact]
        public void ABarcodePageStartsADocumentNamedByItsValue()
        {
            JobInfo job = Job(JobSeparationType.Barcode, s =>
            {
                s.BarcodeAutoDetection = true;
                s.FolderName.CreateFolder = true;
                s.FolderName.NameType = FolderNameType.Barcode;
            }, n =>
            {
                n.FileNameType = FileNameType.Barcode;
                n.BarcodeAutoDetection = true;
                n.BarcodeType = Core.BarcodeType.CODE128;
            });

            // Pages before the first barcode get the naming items' placeholder.
            Assert.Equal(new[] { "INV4711/INV471101.tif:2", "INV4712/INV471201.tif:2", "[Barcode]/[Barcode]01.tif:1" },
                Run(job, Page(), Barcode("INV4711"), Page(), Barcode("INV4712"), Page()));
        }

        [Fact]
        public void ABlankPageEndsADocumentAndIsDropped()
        {
            JobInfo job = Job(JobSeparationType.BlankPage, s =>
            {
                s.BlankPageDetectionLevel = Core.BlankPageDetectionLevel.Middle;
                s.DeleteSeparatorPage = true;
            }, n => { });

            Assert.Equal(new[] { "doc01.tif:2", "doc02.tif:1" }, Run(job, Page(), Page(), Page(true), Page()));
        }

        [Fact]
        public void EveryNPagesStartADocumentInTheNextNumberedFolder()
        {
            JobInfo job = Job(JobSeparationType.FixedPage, s =>
            {
                s.FixedPageCount = 2;
                s.FolderName.CreateFolder = true;
                s.FolderName.Prefix = "box";
                s.FolderName.FolderDigitLength = 2;
                s.FolderName.FolderStartNumber = 1;
            }, n => { });

            Assert.Equal(new[] { "box01/doc01.tif:2", "box02/doc01.tif:2", "box03/doc01.tif:1" }, Run(job, Page(), Page(), Page(), Page(), Page()));
        }

        [Fact]
        public void APageWithTextInTheTargetAreaStartsADocumentNamedByTheText()
        {
            // The top inch of the page, in millimetres; capital letters only.
            JobInfo job = Job(JobSeparationType.OCR, s =>
            {
                s.TargetAreaWidth = 108;
                s.TargetAreaHeight = 25.4;
                s.OcrTargetCharacter = Core.OcrTargetCharacter.CapitalAlphabet;
                s.FolderName.CreateFolder = true;
                s.FolderName.NameType = FolderNameType.OCR;
            }, n =>
            {
                n.FileNameType = FileNameType.OCR;
                n.TargetAreaWidth = 108;
                n.TargetAreaHeight = 25.4;
                n.OcrTargetCharacter = Core.OcrTargetCharacter.CapitalAlphabet;
            });

            // "TOTAL" lies outside the area.
            Assert.Equal(new[] { "INVOICE/INVOICE01.tif:2", "[OCR]/[OCR]01.tif:1" }, Run(job, Page(), Text("INVOICE", "TOTAL"), Page()));
        }
    }
}
