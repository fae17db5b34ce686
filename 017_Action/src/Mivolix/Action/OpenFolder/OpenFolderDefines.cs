/*
 * The names and fixed texts the open-folder action uses: the plug-in's own type id and root element
 * (LoadActionDefine), the element names of its saved settings (BuessinessLogicDefine), the value
 * texts and key of the settings file and the parts of its error message (Message), and the file
 * property that carries a per-file subfolder (PropertyName).
 */
namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// The plug-in's type id and the root element of its settings file.
    /// </summary>
    internal static class LoadActionDefine
    {
        /// <summary>
        /// This plug-in's own type id; it differs from the runner's built-in open-folder action.
        /// </summary>
        public const string OpenFolderId = "159edfde-28b8-40bd-a1b7-6f20e32df427";

        /// <summary>
        /// Root element written by Save, and where ReadXml stops.
        /// </summary>
        public const string OpenFolder = "OpenFolderAction";
    }

    /// <summary>
    /// Element names of the settings file; each is distinct, as ReadXml keys a map by them.
    /// </summary>
    internal static class BuessinessLogicDefine
    {
        public const string TypeId = "TypeId";
        public const string Name = "Name";
        public const string UserName = "UserName";
        public const string Password = "Password";
        public const string SaveTo = "TargetFolder";
        public const string UserConfigVersion = "Id";
        public const string OpenFolder = "OpenFolder";
        public const string OverwriteFile = "OverwriteFile";
    }

    /// <summary>
    /// Value texts of the settings file and the parts of the connection error message.
    /// </summary>
    internal static class Message
    {
        public const string Ver100 = "1.0.0";
        public const string SecretKeyOfOpenFolder = "OpenFolderAction$Password";
        public const string Enable = "true";
        public const string GuidFormat = "D";
        public const string Reason = "(";
        public const string NetWorkExceptionMessageTerm = ")";
    }

    /// <summary>
    /// Names of the properties the runner attaches to each file.
    /// </summary>
    internal static class PropertyName
    {
        /// <summary>
        /// The subfolder, relative to the save folder, that the runner sets on each file.
        /// </summary>
        public const string SubFolder = "RelativeDir";
    }
}
