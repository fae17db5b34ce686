/*
 * Writes each page as a BMP file (the runner's BMP format, FileType.Clipboard).
 * The page's resolution is written into the BMP header, which libgdiplus leaves at 96 dpi.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mivolix.Imaging.IO
{
    internal class BmpEncoder : ImageFileEncoder
    {
        protected override string Extension
        {
            get
            {
                return ".bmp";
            }
        }

        protected override void Encode(Stream stream, int first, int count)
        {
            Bitmap bitmap = files[first].GetBitmap();
            using (MemoryStream bmp = new MemoryStream())
            {
                bitmap.Save(bmp, ImageFormat.Bmp);
                byte[] data = bmp.ToArray();
                // "BM" file header (14 bytes), then the info header: X and Y pixels per metre at 38 and 42.
                if (data.Length > 46 && data[0] == (byte)'B' && data[1] == (byte)'M')
                {
                    BitConverter.GetBytes((int)Math.Round(bitmap.HorizontalResolution / 0.0254)).CopyTo(data, 38);
                    BitConverter.GetBytes((int)Math.Round(bitmap.VerticalResolution / 0.0254)).CopyTo(data, 42);
                }
                stream.Write(data, 0, data.Length);
            }
            ReportProgress(first, null);
        }
    }
}
