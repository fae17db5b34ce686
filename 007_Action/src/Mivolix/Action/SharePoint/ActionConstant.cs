/*
 * The fixed texts of the SharePoint action: its own type id, the HTTP methods it sends, the parts
 * of its error messages, the file property that carries a per-file subfolder, the refused host
 * marker, the settings versions and the element names of its settings file.
 */
namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// Constants of the SharePoint action.
	/// </summary>
	internal static class ActionConstant
	{
		/// <summary>
		/// This plug-in's own type id, the same as in its .adi and destination definition.
		/// </summary>
		public const string CONST_GUID_STRING = "2dfa290f-9a03-4de6-8e0c-7c40a89ff960";

		public const string CONST_MODE_GET = "GET";
		public const string CONST_MODE_HEAD = "HEAD";
		public const string CONST_MODE_PUT = "PUT";
		public const string CONST_MODE_POST = "POST";
		public const string CONST_MODE_DELETE = "DELETE";

		/// <summary>
		/// Put around the inner exception's message in an ActionException message.
		/// </summary>
		public const string CONST_ERRORMESSAGE_STRING_1 = " (";
		public const string CONST_ERRORMESSAGE_STRING_2 = ")";

		/// <summary>
		/// The subfolder, relative to the save folder, that the runner sets on each file.
		/// </summary>
		public const string CONST_PROPERTY_FOLDER = "RelativeDir";
		public const string CONST_SLASH = "/";

		/// <summary>
		/// Hosts containing this text are refused.
		/// </summary>
		public const string CONST_STRING_BLOB_CORE_WINDOWS_NET = "blob.core.windows.net";

		/// <summary>
		/// The version assumed when a settings file has no Version element.
		/// </summary>
		public const string CONST_CURRENT_VER = "1.0";

		/// <summary>
		/// From this version on, the settings file holds the action's Name and Id.
		/// </summary>
		public const string CONST_V10_ACTION_VERSION = "1.0";

		public const string CONST_TAG_VERSION = "Version";
		public const string CONST_TAG_NAME = "Name";
		public const string CONST_TAG_ID = "Id";
		public const string CONST_TAG_USER_NAME = "UserName";
		public const string CONST_TAG_OVERWRITE_FILE = "OverwriteFile";
		public const string CONST_TAG_PASSWORD = "Password";
		public const string CONST_TAG_TARGET_URI = "TargetUri";
		public const string CONST_TAG_SHARE_POINT_ACTION = "SharePointAction";

		public const string CONST_FORMAT_D = "D";
	}
}
