/*
 * The compression choices stored as integers in a job's per-format settings (FileFormatSettings):
 * TIFF black-and-white and colour compression, and PDF image compression. The values are those the
 * server checks and writes as defaults (TIFF 1, PDF DCT 1 or Flate 8).
 */
namespace DocumentCapture.Core
{
    public enum TiffBwCompression
    {
        MH = 1,
        MMR = 2,
    }

    public enum TiffColorCompression
    {
        LZW = 1,
        JPEG_YcbCr420 = 2,
        JPEG_GRAY0FF = 3,
    }

    public enum PdfCompressionString
    {
        DCT = 1,
        Flate = 8,
    }
}
