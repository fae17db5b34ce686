/*
 * Feed source numbering in the Scanner namespace; it adds TPU positive and negative and a
 * double-sided carrier sheet, and shared members sit at different numbers than in DocumentSource,
 * e.g. ADF_Stiching 8 here against 5 there, so values must be mapped by name.
 */
namespace DocumentCapture.Scanner
{
    public enum MivolixScanDocumentSource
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
        ADF_Single = 2,
        /// <summary>
        /// ADF（両面）
        /// </summary>
        ADF_Double = 3,
        /// <summary>
        /// TPU（ポジ）
        /// </summary>
        TPU_Posi = 4,
        /// <summary>
        /// TPU（ネガ）
        /// </summary>
        TPU_Nega = 5,
        /// <summary>
        /// 片面原稿キャリアシート
        /// </summary>
        ADF_Single_Carrier_Sheet = 6,
        /// <summary>
        /// 両面原稿キャリアシート
        /// </summary>
        ADF_Double_Carrier_Sheet = 7,
        /// <summary>
        /// 両面ステッチ操作
        /// </summary>
        ADF_Stiching = 8
    }
}
