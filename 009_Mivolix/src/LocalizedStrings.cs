/*
 * Strongly typed resource class holding a static resource manager and culture; the dialogs read
 * their localized message texts from it.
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
}
