/*
 * Writes PDF files, a page per image sized from the image's resolution. Pages go into one file
 * per run, or into files of "MaxPageNumber" pages when "CreateAll" is off. "CompressionLevel"
 * chooses the image compression: DCT (1) embeds JPEG data, Flate (8) lossless data; black-and-white
 * pages are always kept lossless. "OpenEncryptPassword" and "PrivilegesEncryptPassword" (already
 * decrypted by the job settings) encrypt the file, with printing and editing denied by
 * "IsDenyPrint" and "IsDenyEdit" (a PDF holds such restrictions only when it is encrypted).
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace Mivolix.Imaging.IO
{
    internal class PdfEncoder : ImageFileEncoder
    {
        public const string CreateAllKey = "CreateAll";
        public const string MaxPageNumberKey = "MaxPageNumber";
        public const string CompressionKey = "CompressionLevel";
        public const string IsDenyEditKey = "IsDenyEdit";
        public const string IsDenyPrintKey = "IsDenyPrint";
        public const string OpenPasswordKey = "OpenEncryptPassword";
        public const string PrivilegesPasswordKey = "PrivilegesEncryptPassword";

        /// <summary>
        /// PdfCompressionString.DCT of the job settings (Flate is 8).
        /// </summary>
        public const int CompressionDct = 1;

        /// <summary>
        /// Points per inch of a PDF page.
        /// </summary>
        private const double PointsPerInch = 72.0;

        private const double DefaultResolution = 96.0;

        protected override string Extension
        {
            get
            {
                return ".pdf";
            }
        }

        protected override int PagesPerFile
        {
            get
            {
                return GetSetting(CreateAllKey, true) ? files.Count : GetSetting(MaxPageNumberKey, 1);
            }
        }

        protected override void Encode(Stream stream, int first, int count)
        {
            using (PdfDocument document = new PdfDocument())
            {
                bool useDct = GetSetting(CompressionKey, CompressionDct) == CompressionDct;
                for (int i = first; i < first + count; i++)
                {
                    AddPage(document, files[i].GetBitmap(), useDct);
                    ReportProgress(i, null);
                }

                string openPassword = GetSetting(OpenPasswordKey, string.Empty);
                string privilegesPassword = GetSetting(PrivilegesPasswordKey, string.Empty);
                if (openPassword.Length > 0)
                {
                    document.SecuritySettings.UserPassword = openPassword;
                }
                if (privilegesPassword.Length > 0)
                {
                    document.SecuritySettings.OwnerPassword = privilegesPassword;
                }
                document.SecuritySettings.PermitPrint = !GetSetting(IsDenyPrintKey, false);
                document.SecuritySettings.PermitModifyDocument = !GetSetting(IsDenyEditKey, false);
                document.Save(stream, false);
            }
        }

        /// <summary>
        /// A bitmap made in memory under Mono has no resolution (0); it is taken as GDI+'s 96 dpi.
        /// </summary>
        private static double Resolution(float resolution)
        {
            return resolution > 0 ? resolution : DefaultResolution;
        }

        private static void AddPage(PdfDocument document, Bitmap bitmap, bool useDct)
        {
            PdfPage page = document.AddPage();
            page.Width = XUnit.FromPoint(bitmap.Width * PointsPerInch / Resolution(bitmap.HorizontalResolution));
            page.Height = XUnit.FromPoint(bitmap.Height * PointsPerInch / Resolution(bitmap.VerticalResolution));
            using (MemoryStream imageStream = new MemoryStream())
            {
                bitmap.Save(imageStream, useDct && !IsBlackAndWhite(bitmap) ? ImageFormat.Jpeg : ImageFormat.Png);
                imageStream.Position = 0;
                using (XImage image = XImage.FromStream(imageStream))
                using (XGraphics graphics = XGraphics.FromPdfPage(page))
                {
                    graphics.DrawImage(image, 0, 0, page.Width.Point, page.Height.Point);
                }
            }
        }
    }
}
