/*
 * Defines value sets shared by scan settings: how file names are created, date formats, document
 * sources, a one-value dialog result, barcode type flags and blank page detection levels.
 */
using System;

namespace JobCore
{
#if JOBCORE_OWN_ENUMS // built from DocumentCaptureCore.FileNameCreationMode (016) and DocumentCapture.Core (008)
    public enum FileNameCreationMode
    {
        /// <summary>
        /// カウンタ
        /// </summary>
        Counter = 1,

        /// <summary>
        /// 上書き
        /// </summary>
        Overwrite = 2,

        /// <summary>
        /// 保存しない
        /// </summary>
        DontSave = 3,

        /// <summary>
        /// Zero, so this is the value of an unset FileNameCreationMode.
        /// </summary>
        None = 0
    }

    public enum DateFormat
    {
        YYYYMMDD,
        MMDDYYYY,
        DDMMYYYY,
        YYYY_MM_DD,
        MM_DD_YYYY,
        DD_MM_YYYY
    }

    /// <summary>
    /// Of these sources, only DuplexADF makes the job runner mark back sides.
    /// </summary>
    public enum DocumentSource
    {
        /// <summary>
        /// 原稿台/ADF 自動
        /// </summary>
        Auto,
        /// <summary>
        /// 原稿台
        /// </summary>
        Flatbed,
        /// <summary>
        /// ADF
        /// </summary>
        ADF,
        /// <summary>
        /// 両面ADF
        /// </summary>
        DuplexADF,
        /// <summary>
        /// CSモード
        /// </summary>
        ADF_Single_Carrier_Sheet,
        /// <summary>
        /// スティッチスキャン
        /// </summary>
        ADF_Stiching
    };
#endif

    /// <summary>
    /// カスタムのダイアログ用の戻り値
    /// </summary>
    public enum CustomDialogResult
    {
        /// <summary>
        /// The job runner continues only when ProcessFilter returns this value; any other value is
        /// treated as a cancel.
        /// </summary>
        OK
    }

#if JOBCORE_OWN_ENUMS // built from DocumentCapture.Core (008)
    #region ビットフラグ
    /// <summary>
    /// Values combine bitwise; for example, CODE39 | QR is 0x24, and None (0) selects no type.
    /// </summary>
    [Flags]
    public enum BarcodeType
    {
        None = 0,

        /// <summary>CODABAR</summary>
        CODABAR = 0x01,

        /// <summary>CODE128</summary>
        CODE128 = 0x02,

        /// <summary>CODE39</summary>
        CODE39 = 0x04,

        /// <summary>UPC</summary>
        UPC = 0x08,

        /// <summary>ITF</summary>
        ITF = 0x10,

        /// <summary>QRコード</summary>
        QR = 0x20,

        /// <summary>PDF417</summary>
        PDF417 = 0x40
    }
    #endregion

    /// <summary>
    /// Off means no software blank page detection in the job runner. Low is the level used when
    /// none is read from the custom data.
    /// </summary>
    public enum BlankPageDetectionLevel
    {
        /// <summary>スキップ機能をオフ</summary>
        Off,

        Low,

        Middle,

        High
    }
#endif
}
