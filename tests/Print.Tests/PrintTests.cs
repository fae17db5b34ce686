/*
 * Builds print actions from the print template in the Definitions folder next to the test
 * assembly, gives them image and PDF files, and checks what the local CUPS queues made of them.
 * CreateAction writes the template, filled with a printer name and optional stored driver bytes,
 * to a temporary file that ActionFactory reads back. PrintAndWait runs the action and polls the
 * cups-pdf output folder for a new, complete PDF. pdfinfo and ipptool then read the page count,
 * page size and job attributes from that PDF and its CUPS job. The tests share one output folder,
 * so each looks only at PDFs that were not there before its print, and the printing tests delete
 * the PDF they checked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using System.Threading;
using Mivolix.Action;
using Mivolix.Action.Print;
using Mivolix.DocumentCapture.Action.Print;
using Xunit;

namespace Print.Tests
{
    /// <summary>
    /// Prints through the print plug-in's ActionFactory, as the runner does, to the cups-pdf queues set
    /// up by README's commands: QueueName carries a MIVOLIX model, PlainQueueName the stock cups-pdf one.
    /// </summary>
    public class PrintTests
    {
        public const string QueueName = "MivolixPDF";
        public const string PlainQueueName = "PlainPDF";

        /// <summary>
        /// The type id that ActionFactory.Create takes to make a print action.
        /// </summary>
        static readonly Guid PrintTypeId = new Guid("{4BC1135B-AFE0-483f-8B86-1F5DA1314D55}");
        /// <summary>
        /// CodeBase is a URI; LocalPath turns it into the folder holding Definitions and
        /// two-pages.pdf.
        /// </summary>
        static readonly string BaseDir = Path.GetDirectoryName(new Uri(typeof(PrintTests).Assembly.CodeBase).LocalPath);
        static readonly string OutputDir = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");

        /// <summary>
        /// Nested here, this name hides System.IO.FileInfo inside the class; GetProperty gives no
        /// properties for any name.
        /// </summary>
        class FileInfo : IFileInfo
        {
            public string FileName { get; set; }
            public object GetProperty(string name) { return null; }
        }

        /// <summary>
        /// The action made from the shipped template, with the given printer (and stored driver bytes),
        /// saved and read back through the factory.
        /// </summary>
        static PrintActionImpl CreateAction(string printerName, string deviceRawData)
        {
            string template = File.ReadAllText(Path.Combine(BaseDir, "Definitions", "templates", "Print.xml"));
            // Plain text replacement: the template must hold the empty element in exactly this
            // form, or the printer name stays unset.
            template = template.Replace("<PrinterName />", "<PrinterName>" + printerName + "</PrinterName>");
            if (deviceRawData != null)
            {
                // The string is decoded only to count its bytes for bytecount; the element keeps
                // the base64 text.
                byte[] raw = Convert.FromBase64String(deviceRawData);
                template = template.Replace("<DeviceRawData bytecount=\"0\" />", "<DeviceRawData bytecount=\"" + raw.Length + "\">" + deviceRawData + "</DeviceRawData>");
            }
            string file = Path.GetTempFileName();
            File.WriteAllText(file, template);
            IAction action = new ActionFactory().Create(PrintTypeId, file);
            // The factory reads the file during Create, so the temporary copy is deleted right
            // afterwards.
            File.Delete(file);
            return (PrintActionImpl)action;
        }

        static string CreateJpeg()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (Bitmap bmp = new Bitmap(600, 800))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Red, 100, 100, 400, 300);
                }
                bmp.Save(file, ImageFormat.Jpeg);
            }
            return file;
        }

        /// <summary>
        /// Runs DoAction and waits for the queue's new output PDF to be complete (pdfinfo reads it).
        /// </summary>
        static string PrintAndWait(PrintActionImpl action)
        {
            Directory.CreateDirectory(OutputDir);
            // PDFs already in the folder are ignored, so output left by earlier prints is not
            // taken for this one.
            HashSet<string> before = new HashSet<string>(Directory.GetFiles(OutputDir, "*.pdf"));
            action.DoAction();
            // 120 tries 500 ms apart, about 60 seconds; a PDF that is still being written can
            // already be listed, so pdfinfo printing "Pages:" is taken as the sign it is complete.
            for (int i = 0; i < 120; i++)
            {
                string output = Directory.GetFiles(OutputDir, "*.pdf").FirstOrDefault(f => !before.Contains(f));
                if (output != null && Run("pdfinfo", "\"" + output + "\"").Contains("Pages:"))
                {
                    return output;
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("no output from " + QueueName + " in " + OutputDir);
        }

        static string Run(string tool, string arguments)
        {
            // Standard error is redirected so it stays out of the test output; only standard
            // output is returned.
            ProcessStartInfo start = new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string PdfInfo(string file, string key)
        {
            // Multiline lets the anchors match each line of pdfinfo's output: "Pages:   3" gives
            // "3"; a missing key gives an empty string.
            return Regex.Match(Run("pdfinfo", "\"" + file + "\""), "^" + key + @":\s*(.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
        }

        /// <summary>
        /// The job's attributes as CUPS keeps them; the job id is in cups-pdf's output name.
        /// </summary>
        static string JobAttribute(string output, string name)
        {
            // cups-pdf names its output after the CUPS job, so a name ending in job_12.pdf gives
            // job id 12.
            string jobId = Regex.Match(output, @"job_(\d+)\.pdf$").Groups[1].Value;
            string attributes = Run("ipptool", "-tv ipp://localhost/jobs/" + jobId + " get-job-attributes.test");
            // ipptool's verbose output lists attributes as name (type) = value, so "copies
            // (integer) = 2" gives "2".
            return Regex.Match(attributes, "^\\s*" + name + @" \([^)]*\) = (.*)$", RegexOptions.Multiline).Groups[1].Value.Trim();
        }

        [Fact]
        public void PrintsTheJpegAndPdfPagesOfAJob()
        {
            PrintActionImpl action = CreateAction(QueueName, null);
            string jpeg = CreateJpeg();
            action.AddFile(new FileInfo { FileName = jpeg });
            action.AddFile(new FileInfo { FileName = Path.Combine(BaseDir, "two-pages.pdf") });

            string output = PrintAndWait(action);
            File.Delete(jpeg);

            // The JPEG becomes one page and two-pages.pdf adds two, giving 3; the template's
            // defaults give no duplex and colour.
            Assert.Equal("3", PdfInfo(output, "Pages"));
            Assert.Equal("None", JobAttribute(output, "Duplex"));
            Assert.Equal("Color", JobAttribute(output, "ColorModel"));
            File.Delete(output);
        }

        [Fact]
        public void UnknownPrinterFailsWithCannotFindPrinter()
        {
            PrintActionImpl action = CreateAction("NoSuchPrinter", null);
            action.AddFile(new FileInfo { FileName = Path.Combine(BaseDir, "two-pages.pdf") });

            // An uninstalled printer name makes DoAction throw before anything reaches CUPS.
            ActionException error = Assert.Throws<ActionException>(() => action.DoAction());

            // Reading the message from the plug-in's resources matches it in whatever culture the
            // test runs.
            ResourceManager resources = new ResourceManager("PrintAction.Properties.Resources", typeof(PrintActionImpl).Assembly);
            Assert.Equal(resources.GetString("Message_Error_CannotFindPrinter"), error.Message);
        }

        [Fact]
        public void InitializerListsOnlyMivolixQueuesWithTheirPaperSizes()
        {
            // The plain queue must be installed, or the empty property list checked below would
            // say nothing.
            Assert.Contains(PlainQueueName, PrinterSettings.InstalledPrinters.Cast<string>());

            PrinterInitializer initializer = new PrinterInitializer();

            // Only QueueName is listed, though PlainQueueName is installed as well.
            Assert.Equal(new[] { QueueName }, initializer.GetEnumValues());
            Assert.Equal(new[] { "UseDuplex", "UseColor", "PaperSize" }, initializer.GetSubordinatePropertyNames(QueueName));
            Assert.Contains("A5", initializer.GetSubordinatePropertyEnumValues(QueueName, "PaperSize"));
            Assert.Empty(initializer.GetSubordinatePropertyNames(PlainQueueName));
        }

        [Fact]
        public void ConvertedPropertiesAndCopiesReachThePrint()
        {
            // Driver bytes saved on Windows (a DEVMODE) cannot be applied here and must not stop the print.
            PrintActionImpl action = CreateAction(QueueName, "AQIDBA==");
            PrinterInitializer initializer = new PrinterInitializer();
            // Each converter sets its property on the action from a string value.
            initializer.GetSubordinatePropertyConverter("PrinterName").SetPropertyValue(action, QueueName);
            initializer.GetSubordinatePropertyConverter("UseDuplex").SetPropertyValue(action, "True");
            initializer.GetSubordinatePropertyConverter("UseColor").SetPropertyValue(action, "False");
            initializer.GetSubordinatePropertyConverter("PaperSize").SetPropertyValue(action, "A5");
            // Two copies of the two-page PDF give the 4 pages checked below.
            action.SetParameter("Copies", 2);
            action.AddFile(new FileInfo { FileName = Path.Combine(BaseDir, "two-pages.pdf") });

            string output = PrintAndWait(action);

            Assert.Equal("4", PdfInfo(output, "Pages"));
            // A5 is about 420 by 595 points; the prefix leaves the rest of the second figure and
            // pdfinfo's suffix unchecked.
            Assert.StartsWith("420 x 59", PdfInfo(output, "Page size"));
            Assert.Equal("2", JobAttribute(output, "copies"));
            // UseColor False reaches CUPS as ColorModel Black, and UseDuplex True as
            // DuplexNoTumble.
            Assert.Equal("Black", JobAttribute(output, "ColorModel"));
            Assert.Equal("DuplexNoTumble", JobAttribute(output, "Duplex"));
            // The converter reads back the same string it was given.
            Assert.Equal("False", initializer.GetSubordinatePropertyConverter("UseColor").GetPropertyValue(action));
            File.Delete(output);
        }
    }
}
