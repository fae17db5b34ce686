/*
 * Feed source choices saved in the DocSource key, Auto (0) being the ScanSetting default; carrier
 * sheet and stitching are 4 and 5 here but 6 and 8 in MivolixScanDocumentSource.
 */
namespace DocumentCapture
{
    public enum DocumentSource
    {
        /// <summary>
        /// 自動
        /// </summary>
        Auto = 0,
        /// <summary>
        /// フラットベッド
        /// </summary>
        Flatbed = 1,
        /// <summary>
        /// ADF（片面）
        /// </summary>
        ADF = 2,
        /// <summary>
        /// ADF（両面）
        /// </summary>
        DuplexADF = 3,
        /// <summary>
        /// 片面原稿キャリアシート
        /// </summary>
        ADF_Single_Carrier_Sheet = 4,
        /// <summary>
        /// 両面ステッチ操作
        /// </summary>
        ADF_Stiching = 5
    }
}
