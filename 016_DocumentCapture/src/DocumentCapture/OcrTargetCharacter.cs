/*
 * Character classes for OCR as a flag set, one bit per class, so classes combine and a check must
 * test a bit rather than compare for equality.
 */
namespace DocumentCapture
{
    using System;

    /// <summary>
    /// For example CapitalAlphabet | Numeric is 0x6 and contains both classes.
    /// </summary>
    [Flags()]
    public enum OcrTargetCharacter
    {
        /// <summary>
        /// なし
        /// </summary>
        None = 0x0000,
        /// <summary>
        /// 小文字（a～z）
        /// </summary>
        SmallAlphabet = 0x0001, 
        /// <summary>
        /// 大文字（A～Z）
        /// </summary>
        CapitalAlphabet = 0x0002,
        /// <summary>
        /// 数字（0～9）
        /// </summary>
        Numeric = 0x0004,
        /// <summary>
        /// 記号（+-*/,.%/\ や空白など）
        /// </summary>
        Symbol = 0x0008
    }
}
