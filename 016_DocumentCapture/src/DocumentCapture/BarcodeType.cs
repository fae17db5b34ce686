/*
 * Barcode symbologies as a flag set, one bit per member, so choices combine with bitwise OR; None
 * (0) means no symbology is chosen.
 */
namespace DocumentCapture
{
    using System;

    /// <summary>
    /// With Flags, CODE39 | QR is 0x24 and prints as "CODE39, QR"; test a member with (value &amp;
    /// CODE39) != 0, not equality.
    /// </summary>
    [Flags()]
    public enum BarcodeType
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// ＣＯＤＡＢＡＲ(ＮＵＭＢＥＲ４)バーコード
        /// </summary>
        CODABAR = 0x0001,
        /// <summary>
        /// ＣＯＤＥ１２８バーコード
        /// </summary>
        CODE128 = 0x0002,
        /// <summary>
        /// ＣＯＤＥ３９バーコード
        /// </summary>
        CODE39 = 0x0004,
        /// <summary>
        /// ＵＰＣ／ＥＡＮバーコード
        /// </summary>
        UPC = 0x0008, 
        /// <summary>
        /// ＩＴＦ（ＣＯＤＥ２５）バーコード
        /// </summary>
        ITF = 0x0010,
        /// <summary>
        /// QRコード
        /// </summary>
        QR = 0x0020,
        /// <summary>
        /// PDF417
        /// </summary>
        PDF417 = 0x0040,
    }
}
