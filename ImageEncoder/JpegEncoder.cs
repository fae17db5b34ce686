/*
 * Writes each page as a JPEG file at the quality of the format's "Quality" setting (0 to 100).
 */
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
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)GetSetting(QualityKey, 84));
                files[first].GetBitmap().Save(stream, GetCodec(ImageFormat.Jpeg), parameters);
            }
            ReportProgress(first, null);
        }
    }
}
