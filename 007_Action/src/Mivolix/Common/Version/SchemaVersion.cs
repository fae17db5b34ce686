/*
 * The schema versions written into saved settings files.
 */
namespace Mivolix.Common.Version
{
	/// <summary>
	/// Schema versions of saved settings.
	/// </summary>
	internal static class SchemaVersion
	{
		/// <summary>
		/// Versions of the actions' settings files.
		/// </summary>
		internal static class ActionVersion
		{
			/// <summary>
			/// The version the SharePoint action writes.
			/// </summary>
			public const string VersionSharePoint = "1.0";
		}
	}
}
