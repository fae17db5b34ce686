/*
 * Chooses OCR (0) or barcode (1) recognition.
 */
namespace DocumentCapture
{
    public enum RecognitionMode
    {
        /// <summary>
        /// OCR
        /// </summary>
        OCR = 0,

        /// <summary>
        /// バーコード
        /// </summary>
        Barcode = 1
    }
}
