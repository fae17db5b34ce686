/*
 * Scan profile kinds saved in the DocType key; with no explicit values, members number from 0 in
 * declaration order, Text 0 through MivolixScanCustomData 7, so inserting or reordering a member
 * changes what numbers already saved in settings files mean.
 */
namespace DocumentCapture
{
    public enum ScanProfileType
    {
        /// <summary>
        /// 文字
        /// </summary>
        Text,
        /// <summary>
        /// 雑誌
        /// </summary>
        Magazine,
        /// <summary>
        /// 新聞
        /// </summary>
        Newspaper,
        /// <summary>
        /// カスタム
        /// </summary>
        Custom,
        /// <summary>
        /// Mivolix Scan 設定
        /// </summary>
        MivolixScanProfile,
        /// <summary>
        /// 自動（ハードウェア）
        /// </summary>
        Auto,
        /// <summary>
        /// スピード（ハードウェア）
        /// </summary>
        Speed,
        /// <summary>
        /// Mivolix Scan 設定（カスタム設定データ）
        /// </summary>
        MivolixScanCustomData
    }
}
