/*
 * Orientation values saved in the Orientation and InputOrientation keys; two sets share numbers,
 * Portrait with Orientation_0 at 0 and Landscape with Orientation_270 at 1, so a stored 0 or 1
 * cannot tell which name was meant.
 */
namespace DocumentCapture
{
    public enum ScanOrientation
    {
        /// <summary>
        /// 縦方向　
        /// </summary>
        Portrait = 0,
        /// <summary>
        /// 横方向
        /// </summary>
        Landscape = 1,
        /// <summary>
        /// 回転なし
        /// </summary>
        Orientation_0 = 0,
        /// <summary>
        /// 90度回転
        /// </summary>
        Orientation_90 = 3,
        /// <summary>
        /// 180度回転
        /// </summary>
        Orientation_180 = 2,
        /// <summary>
        /// 270度回転
        /// </summary>
        Orientation_270 = 1,
        /// <summary>
        /// 自動回転
        /// </summary>
        Auto = 4,
    }
}
