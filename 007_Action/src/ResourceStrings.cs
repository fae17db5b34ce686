/// <summary>
/// The lookups of ResourceStrings: each message is read by its own name from the embedded
/// SharePointAction.ResourceStrings.resources in the current UI culture.
/// </summary>
internal sealed partial class ResourceStrings {
    /// <summary>
    /// The ResourceManager of this assembly's ResourceStrings.resources, created on first use.
    /// </summary>
    internal static global::System.Resources.ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                resourceMan = new global::System.Resources.ResourceManager("SharePointAction.ResourceStrings", typeof(ResourceStrings).Assembly);
            }
            return resourceMan;
        }
    }

    internal static global::System.Globalization.CultureInfo Culture {
        get { return resourceCulture; }
        set { resourceCulture = value; }
    }

    /// <summary>
    /// The message of a failed upload.
    /// </summary>
    internal static string ActionError() {
        return ResourceManager.GetString("ActionError", resourceCulture);
    }

    /// <summary>
    /// The message of a file that already exists at the destination.
    /// </summary>
    internal static string SameFileNameExists() {
        return ResourceManager.GetString("SameFileNameExists", resourceCulture);
    }
}
