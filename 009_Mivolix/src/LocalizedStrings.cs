/*
 * Strongly typed resource class holding a static resource manager and culture; the dialogs read
 * their localized message texts from it, each looked up under its getter's own name.
 */
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Resources;
using System.Windows.Forms;

[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
internal sealed class LocalizedStrings
{
    private static ResourceManager resourceManager;
    private static CultureInfo resourceCulture;

    internal LocalizedStrings()
    {
    }

    internal static ResourceManager ResourceManager
    {
        get
        {
            if (ReferenceEquals(resourceManager, null))
            {
                resourceManager = new ResourceManager("FtpActionUI.Properties.Resources", typeof(LocalizedStrings).Assembly);
            }
            return resourceManager;
        }
    }

    internal static string t()
    {
        return ResourceManager.GetString("t", resourceCulture);
    }

    internal static string r()
    {
        return ResourceManager.GetString("r", resourceCulture);
    }

    internal static string s()
    {
        return ResourceManager.GetString("s", resourceCulture);
    }

    internal static string q()
    {
        return ResourceManager.GetString("q", resourceCulture);
    }
}
