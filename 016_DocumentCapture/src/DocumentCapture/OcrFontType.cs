/*
 * OCR font choice with two values, OCRA as 0 and OCRB as 1.
 */
namespace DocumentCapture
{
    public enum OcrFontType
    {
        /// <summary>
        /// ＯＣＲＡ
        /// </summary>
        OCRA = 0,
        /// <summary>
        /// ＯＣＲＢ
        /// </summary>
        OCRB = 1
    }
}
