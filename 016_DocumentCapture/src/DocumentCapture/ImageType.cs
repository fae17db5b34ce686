/*
 * Color modes saved in the ImageType key; the numbering is the reverse of MivolixScanImageType, so
 * 3 minus a value converts between them, e.g. Color 2 to 1.
 */
namespace DocumentCapture
{
    public enum ImageType
    {
        /// <summary>
        /// 自動
        /// </summary>
        Auto = 3,
        /// <summary>
        /// カラー
        /// </summary>
        Color = 2,
        /// <summary>
        /// グレースケール
        /// </summary>
        Gray = 1,
        /// <summary>
        /// 白黒(2階調)
        /// </summary>
        BW = 0
    }
}
