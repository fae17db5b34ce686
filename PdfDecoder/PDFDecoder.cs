/*
 * Reads the pages of a PDF file as bitmaps. ReadFile takes the page count from poppler's pdfinfo;
 * GetImage renders one page with poppler's pdftoppm (PNG on standard output) and hands it back as
 * an IPdfPage, which owns the bitmap until it is disposed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mivolix.IO.Imaging
{
    /// <summary>
    /// One rendered page; disposing it disposes its bitmap.
    /// </summary>
    public interface IPdfPage : IDisposable
    {
        Bitmap Bitmap { get; }
    }

    public class PDFDecoder
    {
        /// <summary>
        /// Rendering resolution of the pages, in dots per inch.
        /// </summary>
        private const int RenderResolution = 200;

        private string fileName;
        private int pageCount;

        public PDFDecoder()
        {
        }

        /// <summary>
        /// Opens the file and reads its page count; throws IOException when it is no readable PDF.
        /// </summary>
        public void ReadFile(string fileName)
        {
            this.fileName = null;
            pageCount = 0;
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException("PDF file not found", fileName);
            }
            byte[] output = RunTool("pdfinfo", Quote(fileName));
            using (StringReader reader = new StringReader(Encoding.UTF8.GetString(output)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("Pages:", StringComparison.Ordinal))
                    {
                        pageCount = int.Parse(line.Substring(6).Trim(), CultureInfo.InvariantCulture);
                    }
                }
            }
            this.fileName = fileName;
        }

        public int PageCount
        {
            get
            {
                return pageCount;
            }
        }

        /// <summary>
        /// Renders the page at the zero-based index.
        /// </summary>
        public IPdfPage GetImage(int index)
        {
            if (index < 0 || index >= pageCount)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            int pageNumber = index + 1;
            byte[] png = RunTool("pdftoppm", string.Format(CultureInfo.InvariantCulture,
                "-f {0} -l {0} -r {1} -png -singlefile {2}", pageNumber, RenderResolution, Quote(fileName)));
            using (MemoryStream stream = new MemoryStream(png))
            using (Bitmap decoded = new Bitmap(stream))
            {
                // Copy the page so the bitmap does not depend on the stream.
                Bitmap bitmap = new Bitmap(decoded);
                bitmap.SetResolution(RenderResolution, RenderResolution);
                return new PdfPage(bitmap);
            }
        }

        private static string Quote(string path)
        {
            return "\"" + path.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Runs a poppler tool and returns its standard output; a failure becomes an IOException
        /// carrying the tool's message.
        /// </summary>
        private static byte[] RunTool(string tool, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(tool, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            startInfo.CreateNoWindow = true;
            using (Process process = Process.Start(startInfo))
            {
                string error = null;
                process.ErrorDataReceived += delegate(object sender, DataReceivedEventArgs e)
                {
                    if (e.Data != null)
                    {
                        error += e.Data + Environment.NewLine;
                    }
                };
                process.BeginErrorReadLine();
                using (MemoryStream output = new MemoryStream())
                {
                    process.StandardOutput.BaseStream.CopyTo(output);
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        throw new IOException(tool + " failed: " + error);
                    }
                    return output.ToArray();
                }
            }
        }

        private class PdfPage : IPdfPage
        {
            private Bitmap bitmap;

            public PdfPage(Bitmap bitmap)
            {
                this.bitmap = bitmap;
            }

            public Bitmap Bitmap
            {
                get
                {
                    return bitmap;
                }
            }

            public void Dispose()
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
        }
    }
}
