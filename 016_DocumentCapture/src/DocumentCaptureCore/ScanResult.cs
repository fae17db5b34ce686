/*
 * Scan outcome codes: Success 0, Cancelled 1, and negatives for failure (-1) or busy (-2); unlike
 * ProjectResultCode, success here is 0.
 */
namespace DocumentCaptureCore
{
    public enum ScanResult
    {
        /// <summary>
        /// 何にも起きなかった成功
        /// </summary>
        Success = 0,
        /// <summary>
        /// ジョブ開始前の確認画面をキャンセルしたため、スキャンは行われていない
        /// </summary>
        Cancelled = 1,
        /// <summary>
        /// 何かしら失敗した
        /// </summary>
        Failure = -1,
        /// <summary>
        /// 相手側がスキャンの処理中だったので話しかけることができなかった
        /// </summary>
        Busy = -2
    }
}
