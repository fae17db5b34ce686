namespace DocumentCapture
{
    /// <summary>
    /// 設定ページに表示するイベントのタイプ
    /// </summary>
    public enum ScannerEventType
    {
        /// <summary>
        /// 本体操作
        /// </summary>
        HW_FixedButton = 0,
        /// <summary>
        /// ジョブ登録
        /// </summary>
        Job_Registration = 1,
        /// <summary>
        /// 本体操作（ジョブ選択）
        /// </summary>
        MFP_FixedEvent = 2,
    }
}
