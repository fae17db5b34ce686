/*
 * Writes TIFF files: one per page, or one per run with a directory per page (multi-page TIFF).
 * Black-and-white pages are compressed by the "BWCompression" setting (MH = 1 as CCITT group 3
 * 1-D, MMR = 2 as CCITT group 4), other pages are written as RGB with LZW, also for the JPEG
 * "ColorCompression" choices. The files are written with LibTiff.NET in Intel byte order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using BitMiracle.LibTiff.Classic;

namespace Mivolix.Imaging.IO
{
    internal class TiffEncoder : ImageFileEncoder
    {
        public const string BWCompressionKey = "BWCompression";
        public const string ColorCompressionKey = "ColorCompression";

        /// <summary>
        /// TiffBwCompression.MMR of the job settings.
        /// </summary>
        private const int BWCompressionMmr = 2;

        private bool multiPage;

        public TiffEncoder(bool multiPage)
        {
            this.multiPage = multiPage;
        }

        protected override string Extension
        {
            get
            {
                return ".tif";
            }
        }

        protected override int PagesPerFile
        {
            get
            {
                return multiPage ? files.Count : 1;
            }
        }

        protected override void Encode(Stream stream, int first, int count)
        {
            // The "w" mode creates a new file in the caller's stream and "l" picks little-endian
            // byte order; "page" is only the name LibTiff gives the file in its messages.
            using (Tiff tiff = Tiff.ClientOpen("page", "wl", stream, new TiffStream()))
            {
                for (int i = first; i < first + count; i++)
                {
                    Bitmap page = files[i].GetBitmap();
                    tiff.SetField(TiffTag.IMAGEWIDTH, page.Width);
                    tiff.SetField(TiffTag.IMAGELENGTH, page.Height);
                    tiff.SetField(TiffTag.XRESOLUTION, page.HorizontalResolution);
                    tiff.SetField(TiffTag.YRESOLUTION, page.VerticalResolution);
                    tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    // Page tags are set only when the file holds several pages; PAGENUMBER takes
                    // the page's zero-based place in this file and the file's page count, so the
                    // third of five pages gets 2 and 5.
                    if (count > 1)
                    {
                        tiff.SetField(TiffTag.SUBFILETYPE, BitMiracle.LibTiff.Classic.FileType.PAGE);
                        tiff.SetField(TiffTag.PAGENUMBER, i - first, count);
                    }
                    // Only Format1bppIndexed counts as black-and-white, so an 8-bit grey page
                    // takes the colour path.
                    if (IsBlackAndWhite(page))
                    {
                        WriteBlackAndWhite(tiff, page);
                    }
                    else
                    {
                        WriteColour(tiff, page);
                    }
                    // WriteDirectory ends this page's directory, so the next page's SetField calls
                    // start a fresh one.
                    tiff.WriteDirectory();
                    ReportProgress(i, null);
                }
            }
        }

        /// <summary>
        /// Writes a 1-bit page with 0 as white, inverting the rows when the bitmap's palette
        /// starts with black.
        /// </summary>
        private void WriteBlackAndWhite(Tiff tiff, Bitmap page)
        {
            // A missing or non-int setting gives 1, which means group 3 coding.
            bool mmr = GetSetting(BWCompressionKey, 1) == BWCompressionMmr;
            tiff.SetField(TiffTag.COMPRESSION, mmr ? Compression.CCITTFAX4 : Compression.CCITTFAX3);
            if (!mmr)
            {
                // A value of 0 asks for plain 1-D coding, with no 2-D rows, uncompressed mode or
                // fill bits.
                tiff.SetField(TiffTag.GROUP3OPTIONS, 0);
            }
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
            // The whole page goes into a single strip.
            tiff.SetField(TiffTag.ROWSPERSTRIP, page.Height);
            // Under MINISWHITE a 0 bit is white, so rows are flipped when palette entry 0 is dark
            // and 0 therefore means black in the bitmap; an empty palette leaves the bits as they
            // are.
            bool invert = page.Palette.Entries.Length > 0 && page.Palette.Entries[0].GetBrightness() < 0.5f;
            // Each row holds 8 pixels per byte, rounded up, so a 1700-pixel row takes 213 bytes.
            WriteRows(tiff, page, PixelFormat.Format1bppIndexed, (page.Width + 7) / 8, delegate(byte[] row)
            {
                for (int x = 0; invert && x < row.Length; x++)
                {
                    row[x] = (byte)~row[x];
                }
            });
        }

        /// <summary>
        /// Writes a page as 8-bit RGB with LZW.
        /// </summary>
        private void WriteColour(Tiff tiff, Bitmap page)
        {
            tiff.SetField(TiffTag.COMPRESSION, Compression.LZW);
            tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.RGB);
            tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
            tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
            // DefaultStripSize(0) leaves the number of rows in each strip to LibTiff.
            tiff.SetField(TiffTag.ROWSPERSTRIP, tiff.DefaultStripSize(0));
            using (Bitmap rgb = new Bitmap(page.Width, page.Height, PixelFormat.Format24bppRgb))
            {
                using (Graphics g = Graphics.FromImage(rgb))
                {
                    // Width and height are given so the page is copied pixel for pixel; without
                    // them GDI+ would scale by the ratio of the two bitmaps' resolutions.
                    g.DrawImage(page, 0, 0, page.Width, page.Height);
                }
                // The row length leaves out the padding bytes at the end of each stride.
                WriteRows(tiff, rgb, PixelFormat.Format24bppRgb, page.Width * 3, delegate(byte[] row)
                {
                    // GDI+ keeps blue first.
                    for (int x = 0; x < row.Length; x += 3)
                    {
                        byte blue = row[x];
                        row[x] = row[x + 2];
                        row[x + 2] = blue;
                    }
                });
            }
        }

        /// <summary>
        /// A single buffer is reused for every row, so convert must change it in place before
        /// WriteScanline takes it; rows are written from top to bottom.
        /// </summary>
        private static void WriteRows(Tiff tiff, Bitmap bitmap, PixelFormat format, int rowLength, Action<byte[]> convert)
        {
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, format);
            try
            {
                byte[] row = new byte[rowLength];
                for (int y = 0; y < bitmap.Height; y++)
                {
                    // Stride is padded to four bytes, so only rowLength bytes are copied from each
                    // row; the 64-bit product keeps y times Stride from overflowing on large
                    // pages.
                    Marshal.Copy(new IntPtr(data.Scan0.ToInt64() + (long)y * data.Stride), row, 0, rowLength);
                    convert(row);
                    tiff.WriteScanline(row, y);
                }
            }
            finally
            {
                // The bits are unlocked even when LibTiff throws; Save then raises that error as a
                // "Format Error" IOException.
                bitmap.UnlockBits(data);
            }
        }
    }
}
