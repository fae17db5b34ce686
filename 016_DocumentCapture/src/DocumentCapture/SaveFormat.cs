/*
 * Output file formats whose numbers do not follow declaration order, BMP being 1 and PDF 2, so
 * stored integers must be cast rather than matched to list position.
 */
namespace DocumentCapture
{
    public enum SaveFormat
    {
        /// <summary>
        /// JPEG 形式
        /// </summary>
        JPEG = 0,

        /// <summary>
        /// PDF　形式
        /// </summary>
        PDF = 2,

        /// <summary>
        /// Windows ビットマップ形式
        /// </summary>
        BMP = 1,

        /// <summary>
        /// TIFF 形式（繰り返し圧縮）
        /// </summary>
        TIFF = 3,
        /// <summary>
        /// MultiTIFF形式
        /// </summary>
        MultiTiff = 4,
    }
}
