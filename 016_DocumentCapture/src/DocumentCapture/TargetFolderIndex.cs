namespace DocumentCapture
{
    /// <summary>
    /// 保存フォルダの指定
    /// </summary>
    public enum TargetFolderIndex
    {
        /// <summary>
        /// ドキュメントフォルダを使用する
        /// </summary>
        Documents = 0,
        /// <summary>
        /// ピクチャフォルダを使用する
        /// </summary>
        Pictures = 1,
        /// <summary>
        /// カスタムフォルダを使用する
        /// </summary>
        Custom = 2
    }
}
