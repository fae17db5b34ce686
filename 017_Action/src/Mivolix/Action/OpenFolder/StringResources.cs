/*
 * Looks up the open-folder action's messages in its embedded StringResources.resources by name.
 */
using System.Globalization;
using System.Resources;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// Localizable messages of the open-folder action.
    /// </summary>
    internal static class StringResources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("OpenFolderAction.StringResources", typeof(StringResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// The first line of the message shown when the target folder cannot be written.
        /// </summary>
        internal static string ErrorConnectNetworkDrive
        {
            get { return ResourceManager.GetString("ErrorConnectNetworkDrive", Culture); }
        }
    }
}
