/*
 * Writes each page as a JPEG file at the quality of the format's "Quality" setting (0 to 100).
 * The page's resolution is written into the JFIF header, which libgdiplus leaves at 1:1.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mivolix.Imaging.IO
{
    internal class JpegEncoder : ImageFileEncoder
    {
        public const string QualityKey = "Quality";

        protected override string Extension
        {
            get
            {
                return ".jpg";
            }
        }

        protected override void Encode(Stream stream, int first, int count)
        {
            Bitmap bitmap = files[first].GetBitmap();
            using (EncoderParameters parameters = new EncoderParameters(1))
            using (MemoryStream jpeg = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, GetSetting(QualityKey, 84));
                bitmap.Save(jpeg, GetCodec(ImageFormat.Jpeg), parameters);
                byte[] data = jpeg.ToArray();
                // SOI, then APP0 "JFIF\0": units at 13 (1 = dots per inch), X and Y density at 14 and 16.
                if (data.Length > 18 && data[3] == 0xE0 && data[6] == (byte)'J' && data[7] == (byte)'F')
                {
                    int dpiX = (int)Math.Round(bitmap.HorizontalResolution), dpiY = (int)Math.Round(bitmap.VerticalResolution);
                    data[13] = 1;
                    data[14] = (byte)(dpiX >> 8); data[15] = (byte)dpiX;
                    data[16] = (byte)(dpiY >> 8); data[17] = (byte)dpiY;
                }
                stream.Write(data, 0, data.Length);
            }
            ReportProgress(first, null);
        }
    }
}
