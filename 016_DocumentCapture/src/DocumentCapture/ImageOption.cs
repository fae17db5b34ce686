/*
 * Color enhance or dropout choice saved in the ImageOption key; 1 to 3 enhance red, green or blue
 * and 4 to 6 drop the same colors in the same order, so DropoutGreen (5) sits three above
 * EnhanceGreen (2).
 */
namespace DocumentCapture
{
    public enum ImageOption
    {
        /// <summary>
        /// OFF
        /// </summary>
        Off = 0,
        /// <summary>
        /// R（赤）
        /// </summary>
        EnhanceRed = 1,
        /// <summary>
        /// G（緑）
        /// </summary>
        EnhanceGreen = 2,
        /// <summary>
        /// B（青）
        /// </summary>
        EnhanceBlue = 3,
        /// <summary>
        /// R（赤）
        /// </summary>
        DropoutRed = 4,
        /// <summary>
        /// G（緑）
        /// </summary>
        DropoutGreen = 5,
        /// <summary>
        /// B（青）
        /// </summary>
        DropoutBlue = 6,
    }
}
