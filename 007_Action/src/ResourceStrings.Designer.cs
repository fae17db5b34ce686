/// <summary>
///   A strongly-typed resource class, for looking up localized strings, etc.
/// </summary>
// このクラスは StronglyTypedResourceBuilder が StronglyTypedResourceBuilder
// クラスを使用してご自分で生成されました。
// メンバーを追加または削除するには、.ResX ファイルを編集して、/str コマンド ライン オプションを指定して
// ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal sealed partial class ResourceStrings {
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal ResourceStrings() {
    }
}
