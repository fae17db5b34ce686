/*
 * The print action's messages, looked up by name in the PrintAction.Properties.Resources table
 * (src/Properties/Resources.resx).
 */
namespace PrintAction.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("PrintAction.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The file could not be printed..
        /// </summary>
        internal static string Message_Error_CannotPrintFile {
            get {
                return ResourceManager.GetString("Message_Error_CannotPrintFile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to The printer could not be found..
        /// </summary>
        internal static string Message_Error_CannotFindPrinter {
            get {
                return ResourceManager.GetString("Message_Error_CannotFindPrinter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Printing failed..
        /// </summary>
        internal static string Message_Error_CannotPrint {
            get {
                return ResourceManager.GetString("Message_Error_CannotPrint", resourceCulture);
            }
        }
    }
}
