/*
 * Rotation numbering in the Scanner namespace; 90 and 270 degrees are 1 and 3 here but 3 and 1 in
 * ScanOrientation, while 0, 180 and auto share values.
 */
namespace DocumentCapture.Scanner
{
    public enum MivolixScanRotate
    {
        /// <summary>
        /// 回転なし
        /// </summary>
        Rot_0 = 0,
        /// <summary>
        /// 90度回転
        /// </summary>
        Rot_90 = 1,
        /// <summary>
        /// 180度回転
        /// </summary>
        Rot_180 = 2,
        /// <summary>
        /// 270度回転
        /// </summary>
        Rot_270 = 3,
        /// <summary>
        /// 自動回転
        /// </summary>
        Rot_Auto = 4
    }
}
