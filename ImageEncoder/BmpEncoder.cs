/*
 * Writes each page as a BMP file (the runner's BMP format, FileType.Clipboard).
 */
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
            files[first].GetBitmap().Save(stream, ImageFormat.Bmp);
            ReportProgress(first, null);
        }
    }
}
