/*
 * Color mode numbering in the Scanner namespace, the reverse of ImageType, e.g. Gray 2 here is
 * Gray 1 there.
 */
namespace DocumentCapture.Scanner
{
    public enum MivolixScanImageType
    {
        /// <summary>
        /// 自動
        /// </summary>
        Auto = 0,
        /// <summary>
        /// カラー
        /// </summary>
        Color = 1,
        /// <summary>
        /// グレースケール
        /// </summary>
        Gray = 2,
        /// <summary>
        /// 白黒(2階調)
        /// </summary>
        BW = 3
    }
}
