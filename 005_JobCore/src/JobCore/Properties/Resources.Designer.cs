namespace JobCore.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JobCore.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての resource lookup に対する
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Barcode_Detection_Title {
            get {
                return ResourceManager.GetString("Barcode_Detection_Title", resourceCulture);
            }
        }
        
        internal static string DetecteArea_Label {
            get {
                return ResourceManager.GetString("DetecteArea_Label", resourceCulture);
            }
        }
        
        internal static string Label_TakeNoAction {
            get {
                return ResourceManager.GetString("Label_TakeNoAction", resourceCulture);
            }
        }
        
        internal static string Message_DiskSpaceNoEnough {
            get {
                return ResourceManager.GetString("Message_DiskSpaceNoEnough", resourceCulture);
            }
        }
        
        internal static string Message_FileFormatLimitation {
            get {
                return ResourceManager.GetString("Message_FileFormatLimitation", resourceCulture);
            }
        }
        
        internal static string Message_UnknownError {
            get {
                return ResourceManager.GetString("Message_UnknownError", resourceCulture);
            }
        }
        
        internal static string OCR_Detection_Title {
            get {
                return ResourceManager.GetString("OCR_Detection_Title", resourceCulture);
            }
        }
        
        internal static string Page_Label {
            get {
                return ResourceManager.GetString("Page_Label", resourceCulture);
            }
        }
        
        internal static string String_AppName {
            get {
                return ResourceManager.GetString("String_AppName", resourceCulture);
            }
        }
        
        internal static string String_NoDetectionArea {
            get {
                return ResourceManager.GetString("String_NoDetectionArea", resourceCulture);
            }
        }
        
        internal static string String_OpenFolder {
            get {
                return ResourceManager.GetString("String_OpenFolder", resourceCulture);
            }
        }
        
        internal static string String_ScannerBusy {
            get {
                return ResourceManager.GetString("String_ScannerBusy", resourceCulture);
            }
        }
    }
}
