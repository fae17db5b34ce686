/*
 * Names of the properties the runner attaches to each file it hands to an action.
 */
namespace Mivolix.Action
{
	/// <summary>
	/// ジョブファイルのメタデータ名
	/// </summary>
	internal static class JobFileMetadata
	{
		/// <summary>
		/// 保存先のサブフォルダ(相対パス)。ランナーが "RelativeDir" の名前で設定する。
		/// </summary>
		public const string METATAG_POSITIONINFOMATION_STRING = "RelativeDir";
	}
}
