/*
 * Paper size choices stored as integers in the DocSize key; ScanSetting.GetPaperArea maps named
 * sizes to width and height, while UserDefined makes Save write PaperWidth and PaperHeight
 * instead.
 */
namespace DocumentCapture
{
    /// <summary>
    /// Values 0 to 10 run consecutively and MaxSize is -1; GetPaperArea has no case for UserDefined
    /// or MaxSize, so both get the A4 size.
    /// </summary>
    public enum PaperSize
    {
        /// <summary>
        /// A4　用紙
        /// </summary>
        A4 = 0,
        /// <summary>
        /// レター　用紙
        /// </summary>
        Letter = 1,
        /// <summary>
        /// リーガル　用紙
        /// </summary>
        Legal = 2,
        /// <summary>
        /// A5　用紙
        /// </summary>
        A5 = 3,
        /// <summary>
        /// B5　用紙
        /// </summary>
        B5 = 4,
        /// <summary>
        /// タブロイド　用紙
        /// </summary>
        Tabloid = 5,
        /// <summary>
        /// B4　用紙
        /// </summary>
        B4 = 6,
        /// <summary>
        /// A3　用紙
        /// </summary>
        A3 = 7,
        /// <summary>
        /// A6　用紙
        /// </summary>
        A6 = 8,
        /// <summary>
        /// ユーザ定義
        /// </summary>
        UserDefined = 9,
        /// <summary>
        /// 原稿検出
        /// </summary>
        AutoDetect = 10,
        /// <summary>
        /// 最大
        /// </summary>
        MaxSize = -1,
    }
}
