/*
 * Jobs run through the running service into the FTP, SharePoint, print and mail destinations: the
 * destination is saved with SaveDestinationSettings, the job (one page per document, each document
 * in its own "box" folder) with SaveJob, and ExecuteJob has JobRunner.exe scan the pages put in
 * $DCPS_SCAN_INPUT and hand the files to the destination; its end entry lands in scanner.log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using DcpServer;
using Xunit;
using SaveFormat = DocumentCapture.Core.SaveFormat;

namespace DestinationRuns.Tests
{
    /// <summary>
    /// The scanner the tests run their jobs on, registered once for the class.
    /// </summary>
    public sealed class Scanner : IDisposable
    {
        /// <summary>
        /// Constructor and ExecuteJob both use this address; the constructor first removes whatever
        /// scanner the service reports at it.
        /// </summary>
        public const string Address = "127.0.0.73";
        public static readonly string BaseAddress = Environment.GetEnvironmentVariable("DCPS_URL") ?? "http://127.0.0.1:8731/DcpServer/";
        /// <summary>
        /// Field initializers run before the constructor body, so both channels exist when the
        /// constructor uses Scanners.
        /// </summary>
        public readonly IScannerManager Scanners = Open<IScannerManager>("ScannerManager");
        public readonly IJobManager Jobs = Open<IJobManager>("JobManager");
        public readonly ScannerInfo Info;

        /// <summary>
        /// Registers a fresh scanner on the first installed driver (at least one must be
        /// installed); the Info returned by Connect is saved and its Id is what every test and
        /// Dispose use.
        /// </summary>
        public Scanner()
        {
            Scanners.Remove(Scanners.GetScannerByAddress(Address));
            ScannerInfo s = Scanners.Create();
            s.Name = "destination-runs";
            s.Address = Address;
            s.DriverName = Scanners.GetInstalledDriver()[0];
            Info = Scanners.Connect(s);
            Scanners.Save(Info);
        }

        /// <summary>
        /// Each call builds its own ChannelFactory over basic HTTP and returns a proxy for contract
        /// T at BaseAddress + name.
        /// </summary>
        public static T Open<T>(string name)
        {
            return new ChannelFactory<T>(new BasicHttpBinding(), new EndpointAddress(BaseAddress + name)).CreateChannel();
        }

        /// <summary>
        /// Removes by Id only the scanner this fixture registered.
        /// </summary>
        public void Dispose()
        {
            Scanners.Remove(Scanners.GetScannerById(Info.Id));
        }
    }

    /// <summary>
    /// xUnit makes one Scanner for the whole class but a new instance of this class per test, so
    /// pages, servers and root are created and removed around every test.
    /// </summary>
    public class DestinationRunTests : IClassFixture<Scanner>, IDisposable
    {
        /// <summary>
        /// Folder the job's scan reads its pages from; the constructor asserts it is set before
        /// creating it.
        /// </summary>
        private static readonly string Input = Environment.GetEnvironmentVariable("DCPS_SCAN_INPUT");
        /// <summary>
        /// Five folders up from the test assembly's folder, then "bin"; the server script is found
        /// under bin/../stubs.
        /// </summary>
        private static readonly string Bin = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(new Uri(typeof(Scanner).Assembly.CodeBase).LocalPath), "../../../../../bin"));
        /// <summary>
        /// Folder under HOME where new PDF printer output is looked for.
        /// </summary>
        private static readonly string PdfOutput = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
        private readonly Scanner scanner;
        private readonly IJobManager jobs;
        private readonly List<Process> servers = new List<Process>();
        /// <summary>
        /// Unique per test: FTP root, upload root, mailbox parent and the place printed PDFs are
        /// moved to; Dispose deletes it recursively.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "destruns-" + Guid.NewGuid().ToString("N"));

        public DestinationRunTests(Scanner scanner)
        {
            Assert.False(string.IsNullOrEmpty(Input), "DCPS_SCAN_INPUT names the stand-in's input folder, as for the service");
            this.scanner = scanner;
            jobs = scanner.Jobs;
            Directory.CreateDirectory(root);
            Directory.CreateDirectory(Input);
            // Two white 170x220 pages with a black bar at y = 40 * i (40, then 80), saved as
            // destruns-1.png and destruns-2.png; with one page per document this gives the two
            // documents the tests expect.
            for (int i = 1; i <= 2; i++)
            {
                using (Bitmap page = new Bitmap(170, 220))
                using (Graphics g = Graphics.FromImage(page))
                {
                    g.Clear(Color.White);
                    g.FillRectangle(Brushes.Black, 20, 40 * i, 100, 10);
                    page.Save(Path.Combine(Input, "destruns-" + i + ".png"), ImageFormat.Png);
                }
            }
        }

        public void Dispose()
        {
            // Kill then WaitForExit for every server Serve started in this test; with none started
            // the loop does nothing.
            foreach (Process server in servers)
            {
                server.Kill();
                server.WaitForExit();
            }
            // Only the "destruns-" pages are deleted, so other files in the input folder stay.
            foreach (string file in Directory.GetFiles(Input, "destruns-*"))
            {
                File.Delete(file);
            }
            Directory.Delete(root, true);
        }

        /// <summary>
        /// Starts a stand-in server on a free port of 127.0.0.1 ({0} in the arguments) and waits until it answers.
        /// </summary>
        private int Serve(string arguments)
        {
            // Port 0 lets the system pick a free port, which is read and released so the Python
            // server can bind it.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // "{0}" in arguments becomes the port; both output streams are redirected and read
            // asynchronously so the child is not blocked by full pipe buffers.
            Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", string.Format(arguments, port)) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            server.BeginOutputReadLine();
            server.BeginErrorReadLine();
            servers.Add(server);
            // Up to 100 connect attempts 100 ms apart (about 10 s), stopping at the first success;
            // the port is returned even if none succeeds.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                    {
                        break;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            return port;
        }

        /// <summary>
        /// A new destination of the type, with the given name/value pairs, saved for the scanner.
        /// </summary>
        private Guid Destination(Guid type, params string[] values)
        {
            // The new setting carries its own "Id"; values are read as key/value pairs, e.g.
            // ("UserName", "scan", "Password", "secret") sets two keys, and an odd count throws on
            // values[i + 1].
            Dictionary<string, string> setting = jobs.CreateDestinationSetting(scanner.Info.Id, type);
            for (int i = 0; i < values.Length; i += 2)
            {
                setting[values[i]] = values[i + 1];
            }
            // Set after the pairs, so it overrides any "Name" given; it is "dest" plus the first
            // eight characters of the Id string.
            setting["Name"] = "dest" + setting["Id"].Substring(0, 8);
            jobs.SaveDestinationSettings(scanner.Info.Id, type, new Guid(setting["Id"]), setting);
            return new Guid(setting["Id"]);
        }

        private Guid Type(string name)
        {
            // Single throws unless exactly one destination type has that name.
            return jobs.GetDestinationTypes().Single(t => t.Name == name).TypeId;
        }

        /// <summary>
        /// Saves a job that puts each page into its own folder ("box1", "box2") and runs it; gives the
        /// scanner.log fields (time, type, qualifier, uri, scanner, job, ticket, pages, "", error) of its end entry.
        /// </summary>
        private string[] Run(Guid type, Guid destination, SaveFormat format)
        {
            // Prefix "doc", one-digit counter from 1 and no date give "doc1"; separating every
            // page into folders "box" + one digit from 1 gives box1 and box2, the paths the tests
            // expect.
            JobInfo job = jobs.CreateJob(scanner.Info.Id);
            job.Name = "job " + destination.ToString("N").Substring(0, 8);
            job.DestinationTypeId = type;
            job.DestinationId = destination;
            job.SaveSettings.FileFormat = format;
            FileNameSetting name = job.SaveSettings.NameSettings;
            name.FileNameType = FileNameType.Prefix;
            name.FilePrefix = "doc";
            name.UseDateTime = false;
            name.CounterDigit = 1;
            name.CounterStartNumber = 1;
            JobSeparationSetting separation = job.SaveSettings.JobSeparationSettings;
            separation.UseJobSeparation = true;
            separation.JobSeparationType = JobSeparationType.FixedPage;
            separation.FixedPageCount = 1;
            separation.FolderName = new FolderNameSetting { CreateFolder = true, Prefix = "box", FolderDigitLength = 1, FolderStartNumber = 1 };
            jobs.SaveJob(scanner.Info.Id, job);

            // ExecuteJob must return 0; the outcome is then read from the scanner's log, written
            // while the job runs.
            Assert.Equal(0, jobs.ExecuteJob(scanner.Info.Id, job.Id, Scanner.Address, string.Empty));
            string log = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix", "DCPS", "Scanners", scanner.Info.Id.ToString(), "Logs", "scanner.log");
            // Up to 240 polls 250 ms apart (60 s); each pass rereads the whole log, splits lines
            // on tabs and takes the first line whose job field (5) is the job Id in "N" form and
            // whose field 2 is not 32769.
            for (int i = 0; i < 240; i++)
            {
                string[] entry = (File.Exists(log) ? File.ReadAllLines(log) : new string[0]).Select(l => l.Split('\t'))
                    .FirstOrDefault(f => f[5] == job.Id.ToString("N") && f[2] != "32769");
                if (entry != null)
                {
                    return entry;
                }
                Thread.Sleep(250);
            }
            throw new TimeoutException("no end entry for " + job.Name);
        }

        /// <summary>
        /// Fields 2, 7 and 9 must be "32772", "2" pages and a literal pair of double quotes.
        /// </summary>
        private static void Ended(string[] entry)
        {
            Assert.Equal(new[] { "32772", "2", "\"\"" }, new[] { entry[2], entry[7], entry[9] });
        }

        /// <summary>
        /// Paths relative to folder (the folder prefix and one separator cut off), sorted ordinally
        /// so the order does not depend on culture.
        /// </summary>
        private static string[] Files(string folder)
        {
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void FtpJobPutsTheFilesInTheirSubfolders()
        {
            // pyftpdlib serves root with write access (-w) for user scan, password secret, on the
            // chosen port.
            int port = Serve("-m pyftpdlib -i 127.0.0.1 -p {0} -w -d \"" + root + "\" -u scan -P secret");
            Guid ftp = Type("FTP");
            Guid destination = Destination(ftp, "DestinationUri", "ftp://127.0.0.1:" + port + "/", "UserName", "scan", "Password", "secret");

            Ended(Run(ftp, destination, SaveFormat.JPEG));

            // Two documents land as doc1.jpg in box1 and box2 under the FTP root.
            Assert.Equal(new[] { "box1/doc1.jpg", "box2/doc1.jpg" }, Files(root));
        }

        [Fact]
        public void SharePointJobStoresTheFilesInTheirSubfoldersWithSettingsThatRoundTrip()
        {
            // The same upload server script the plug-in tests use, rooted at this test's root.
            int port = Serve("\"" + Path.Combine(Bin, "..", "stubs", "sharepoint_server.py") + "\" --port {0} --root \"" + root + "\" --user scan --password secret");
            Guid sharePoint = Type("SharePoint");
            string[] values = { "TargetUri", "http://127.0.0.1:" + port + "/docs/", "UserName", "scan", "Password", "secret", "OverwriteFile", "True" };
            Guid destination = Destination(sharePoint, values);

            Dictionary<string, string> saved = jobs.GetDestinationSettings(scanner.Info.Id, sharePoint, destination);
            // Rebuilds key, value, key, value from the stored setting, so the service must return
            // every pair exactly as given and in this order.
            Assert.Equal(values, new[] { "TargetUri", "UserName", "Password", "OverwriteFile" }.SelectMany(k => new[] { k, saved[k] }));
            Ended(Run(sharePoint, destination, SaveFormat.PDF));

            // The target URI's path /docs/ puts both folders under root/docs.
            Assert.Equal(new[] { "docs/box1/doc1.pdf", "docs/box2/doc1.pdf" }, Files(root));
        }

        [Fact]
        public void MailJobSendsTheFilesAsAttachments()
        {
            string mailbox = Path.Combine(root, "mail");
            // aiosmtpd's Mailbox handler stores each received message as a file in a maildir at
            // mailbox, new messages under "new".
            int port = Serve("-m aiosmtpd -n -l 127.0.0.1:{0} -c aiosmtpd.handlers.Mailbox " + mailbox);
            IDocumentCaptureService service = Scanner.Open<IDocumentCaptureService>("DocumentCaptureService");
            EmailSetting account = service.GetEmailSettings();
            // The service's mail account is pointed at the local SMTP port for this run and
            // restored in finally even when the run fails.
            service.SetEmailSettings(new EmailSetting("127.0.0.1", "", "", false, port, "dcps@localhost"));
            try
            {
                Guid mail = Type("Mail");
                Ended(Run(mail, Destination(mail, "Recipients", "scans@localhost", "Subject", "Scanned pages"), SaveFormat.PDF));
            }
            finally
            {
                service.SetEmailSettings(account);
            }

            // Exactly one message must arrive; it must name the recipient and subject and carry
            // two attachments named doc1.pdf (one per document), matched case-insensitively.
            string message = File.ReadAllText(Directory.GetFiles(Path.Combine(mailbox, "new")).Single());
            Assert.Contains("X-RcptTo: scans@localhost", message);
            Assert.Contains("Subject: Scanned pages", message);
            Assert.Equal(2, Regex.Matches(message, "Content-Disposition: attachment; filename=doc1.pdf", RegexOptions.IgnoreCase).Count);
        }

        [Fact]
        public void PrintJobPrintsItsPagesWithTheSettingsOfTheInstalledPrinter()
        {
            Guid print = Type("Print");
            // Before running, the Print type must offer the PDF printer in PrinterName and A5
            // among that printer's PaperSize values.
            DestinationProperty printer = jobs.GetDestinationTypes().Single(t => t.TypeId == print).Properties.Single(p => p.PropertyName == "PrinterName");
            Assert.Contains("MivolixPDF", printer.EnumValues);
            Assert.Contains("A5", printer.GetSubordinateProperty("MivolixPDF").Single(p => p.PropertyName == "PaperSize").EnumValues);

            string pdf = Printed(print, SaveFormat.PDF, "PrinterName", "MivolixPDF", "Copies", "2", "UseColor", "False", "UseDuplex", "True", "PaperSize", "A5");

            string[] attributes = { "ColorModel", "Duplex", "copies" };
            // Page count from pdfinfo, then ColorModel, Duplex and copies from the print job's
            // attributes, in that order.
            Assert.Equal(new[] { "4", "Black", "DuplexNoTumble", "2" }, new[] { PdfInfo(pdf, "Pages") }.Concat(attributes.Select(a => JobAttribute(pdf, a))));
            // Only the start of pdfinfo's page size text is compared.
            Assert.StartsWith("420 x 59", PdfInfo(pdf, "Page size"));
        }

        /// <summary>
        /// Runs a job into a new print destination and gives the queue's new output PDF, moved into root.
        /// </summary>
        private string Printed(Guid print, SaveFormat format, params string[] values)
        {
            Directory.CreateDirectory(PdfOutput);
            // Files already there are excluded, so only output from this run counts.
            string[] before = Directory.GetFiles(PdfOutput);
            Ended(Run(print, Destination(print, values), format));
            // Up to 120 polls 500 ms apart (60 s); a new file counts only once pdfinfo reports a
            // Pages value, then it is moved into root so Dispose removes it and later runs do not
            // see it.
            for (int i = 0; i < 120; i++)
            {
                string output = Directory.GetFiles(PdfOutput).Except(before).FirstOrDefault();
                if (output != null && PdfInfo(output, "Pages") != string.Empty)
                {
                    string moved = Path.Combine(root, Path.GetFileName(output));
                    File.Move(output, moved);
                    return moved;
                }
                Thread.Sleep(500);
            }
            throw new TimeoutException("no output in " + PdfOutput);
        }

        /// <summary>
        /// Reads all standard output and returns the first capture group of the first match,
        /// trimmed; Multiline makes ^ and $ match per line, and no match gives an empty string.
        /// </summary>
        private static string Output(string tool, string arguments, string pattern)
        {
            using (Process process = Process.Start(new ProcessStartInfo(tool, arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                return Regex.Match(process.StandardOutput.ReadToEnd(), pattern, RegexOptions.Multiline).Groups[1].Value.Trim();
            }
        }

        private static string PdfInfo(string pdf, string key)
        {
            // pdfinfo prints "Key: value" lines, e.g. "Pages: 4" gives "4".
            return Output("pdfinfo", "\"" + pdf + "\"", "^" + key + @":\s*(.*)$");
        }

        /// <summary>
        /// The print job's attribute as CUPS keeps it; the job id ends cups-pdf's output name.
        /// </summary>
        private static string JobAttribute(string pdf, string name)
        {
            // The digits before ".pdf" at the name's end, e.g. "x_job_17.pdf" gives "17";
            // ipptool's output lines such as "copies (integer) = 2" give "2".
            string job = Regex.Match(pdf, @"job_(\d+)\.pdf$").Groups[1].Value;
            return Output("ipptool", "-tv ipp://localhost/jobs/" + job + " get-job-attributes.test", @"^\s*" + name + @" \([^)]*\) = (.*)$");
        }
    }
}
