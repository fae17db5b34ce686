/*
 * How to treat an existing file name: add a counter, overwrite, or skip saving, with None as 0.
 */
namespace DocumentCaptureCore
{
    public enum FileNameCreationMode
    {
        /// <summary>カウンター付きで新しいファイル名を生成する</summary>
        Counter = 1,
        /// <summary>同じファイル名が存在していても上書きする</summary>
        Overwrite = 2,
        /// <summary>ファイルを保存しない</summary>
        DontSave = 3,
        None = 0
    }
}
