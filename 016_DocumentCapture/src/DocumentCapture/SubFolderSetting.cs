namespace DocumentCapture
{
    /// <summary>
    /// サブフォルダの作成条件
    /// </summary>
    public enum SubFolderSetting
    {
        /// <summary>
        /// 作成しない
        /// </summary>
        NoCreate = 0,
        /// <summary>
        /// 日付フォルダを作成
        /// </summary>
        CreateDateNameFolder = 1,
        /// <summary>
        /// バーコードで作成
        /// </summary>
        CreateJobSeparatorNameFolder = 2
    }
}
