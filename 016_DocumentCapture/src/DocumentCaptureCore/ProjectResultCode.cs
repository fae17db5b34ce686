/*
 * Job outcome codes where only Success is positive: 0 means no scan happened, -1 a busy scanner
 * and -2 a cancelled confirmation, so result > 0 tests success.
 */
namespace DocumentCaptureCore
{
    public enum ProjectResultCode
    {
        /// <summary>
        /// ジョブの実行は成功
        /// </summary>
        Success = 1,
        /// <summary>
        /// すでにスキャン処理中という理由でジョブは起動できなかったのでエラー
        /// </summary>
        ErrorScannerBusy = -1,
        /// <summary>
        /// エラー。何らかの理由でスキャンの処理が行われなかった
        /// </summary>
        ErrorNoDocument = 0,
        /// <summary>
        /// スキャン開始前の確認UIの所でCancelを押されたことで処理を中断された
        /// </summary>
        ErrorIgnoreConfirmation = -2
    }
}
