/*
 * Extends ProjectInfoBase with the scan profile, icon, display flags and the external action a
 * scan project launches. The file constructor reads these from an INI project file and a separate
 * .scp scan-setting file, while the SaveProperties override writes them back after the base class
 * has written its own keys. On save the .scp file is always renamed after Uid, whatever name was
 * read in. Extra values for the action are kept in a dictionary that is created only on first
 * write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DocumentCaptureCore.Properties;
using ActionIF;
using Microsoft.Win32;

namespace DocumentCapture
{
  public class ProjectInfo : ProjectInfoBase
  {
    /// <summary>
    /// Action と 共に渡す(添付)する 追加情報を格納するコレクション。
    /// </summary>
    /// <remarks>
    /// コレクションオブジェクトの生成を遅延させるため、
    /// フィールド変数は遅延初期化する設定にしている。
    /// </remarks>
    private Dictionary<string, object> attachedActionProperties;

    #region Public Properties

    /// <summary>スキャン設定</summary>
    public ScanSetting ScanProfile { get; set; }
    /// <summary>スキャン設定ファイル(パス)</summary>
    public string ScanSettingFile { get; protected set; }
    /// <summary>アイコン・ファイル</summary>
    public string IconFile { get; set; }
    /// <summary>ビルドイン・プロジェクトか否か</summary>
    public bool Predefined { get; protected set; }
    /// <summary>Action実行後にファイルを削除するか否か</summary>
    public bool DeleteFileAfterSent { get; set; }
    /// <summary>起動するアクションのスキーマ情報</summary>
    public string AppRegKey { get; protected set; }
    /// <summary>起動するアプリケーション</summary>
    public string AppExeName { get; protected set; }
    /// <summary>起動するアプリケーションに渡す実行オプション</summary>
    public string CmdOption { get; set; }
    /// <summary>表示フラグ</summary>
    /// <remarks>
    /// 表示フラグ
    /// 0x1 = プレビューを表示
    /// 0x2 = サムネール で表示(0x1とペア)
    /// 0x4 = ビュア ウィンドウで表示(0x2とペア)
    /// </remarks>
    public int ShowFlag { get; set; }

    /// <summary>並び順</summary>
    public int OrderHint { get; set; }

    /// <summary>
    /// 起動するActionが用意されているかどうか。
    /// 起動するActionがMuanual-Actionかどうか。
    /// regkey 指定の場合 - Manual-Actionの場合 falseを返す
    /// </summary>
    public bool IsActionValid
    {
      get
      {
        // Only an action Id of 900 is checked against the registry; every other Id counts as valid
        // without any check.
        if (Action.Id == 900)
        {
          return ValidateActionIsInstalled();
        }
        return true;
      }
    }

    #endregion

    #region constructors

    /// <summary>
    /// 新規ProjectInfoオブジェクト作成用コンストラクタ。新規プロジェクト作成時に使用する。
    /// </summary>
    public ProjectInfo()
    {
      Predefined = false;
      // An empty ScanSettingFile makes DeleteProjectFile return without deleting anything until
      // SaveProperties has assigned a path.
      ScanSettingFile = string.Empty;
      ScanProfile = new ScanSetting();
      // Documentカメラ対応の初期値
      {
        ScanProfile.ResolutionIndex = ResolutionIndex.Low;
        ScanProfile.DocumentSource = DocumentSource.Auto;
        ScanProfile.PaperSize = PaperSize.AutoDetect;
        ScanProfile.ImageType = ImageType.Auto;
      }

      ProjectTypeMask = (int)(ProjectType.ScanSystem | ProjectType.AllProject);
    }

    /// <summary>
    /// 新プロジェクト作成用のコンストラクタ。
    /// Onfly/Push/Pull プロジェクト作成用。
    /// </summary>
    public ProjectInfo(ProjectInfo pi)
        : base(pi)
    {
      // The copy starts with no .scp path, so it never shares the source's file; SaveProperties
      // later derives its own path from Uid.
      ScanSettingFile = string.Empty;
      Predefined = pi.Predefined;
      CmdOption = pi.CmdOption;
      AppRegKey = pi.AppRegKey;
      AppExeName = pi.AppExeName;
      IconFile = pi.IconFile;
      ShowFlag = pi.ShowFlag;
      DeleteFileAfterSent = pi.DeleteFileAfterSent;
      // The profile is rebuilt through the ScanSetting copy constructor, so edits to the copy go
      // to a separate object.
      ScanProfile = new ScanSetting(pi.ScanProfile);
      OrderHint = pi.OrderHint;
    }

    /// <summary>
    /// ファイルから、プロジェクト情報を初期化するコンストラクタ。
    /// </summary>
    /// <param name="fileName">プロジェクトファイルのパス</param>
    public ProjectInfo(string fileName, bool predfined)
    {
      Predefined = predfined;
      ProjectFile = fileName;

      IniDocument doc = new IniDocument();
      doc.Load(fileName);

      Id = doc.GetValueAsInt(LaunchKey, "ProjectID", 0);
      // A missing ProjectUid gets a fresh Guid, so an unsaved legacy file yields a different Uid
      // on each load; a malformed Guid string throws FormatException.
      Uid = new Guid(doc.GetValueAsString(LaunchKey, "ProjectUid", Guid.NewGuid().ToString()));
      Action = new ActionProject();
      Action.Id = doc.GetValueAsInt(LaunchKey, "ActionID", 0);
      Action.Uid = new Guid(doc.GetValueAsString(EventLaunchKey, "ExtActionUid", Guid.Empty.ToString()));
      Action.TypeId = new Guid(doc.GetValueAsString(EventLaunchKey, "ExtActionTypeId", Guid.Empty.ToString()));
      // Show and ProjectType are stored as hexadecimal text: "0x3" parses to 3, which is preview
      // plus thumbnail. Text that is not hex throws FormatException.
      ShowFlag = Convert.ToInt32(doc.GetValueAsString(LaunchKey, "Show", "0x0").Trim(), 16);

      ProjectTypeMask = Convert.ToInt32(doc.GetValueAsString(LaunchKey, "ProjectType", "0x0").Trim(), 16);

      ScanSettingFile = doc.GetValueAsString(LaunchKey, "ScanSetting", "");
      // Legacy files have no ScanSetting key; for "Scan.ini" the code first tries "Scan.scp" in
      // the same folder, then "<Uid>.scp".
      if (string.IsNullOrEmpty(ScanSettingFile)) // 過去バージョンのプロジェクトファイルの場合、新しいファイルを作成して保存
      {
        ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + ".scp");
        if (!File.Exists(ScanSettingFile))
        {
          ScanSettingFile = Path.Combine(Path.GetDirectoryName(fileName), Uid.ToString() + ".scp");
        }
      }
      ScanProfile = new ScanSetting(ScanSettingFile);
      OrderHint = doc.GetValueAsInt(LaunchKey, "OrderHint", 0);
      AppRegKey = doc.GetValueAsString(EventLaunchKey, "Reg", "");
      AppExeName = doc.GetValueAsString(EventLaunchKey, "Path", "");
      CmdOption = doc.GetValueAsString(EventLaunchKey, "Option", "");
      // Any nonzero value, not only 1, turns deletion after sending on.
      DeleteFileAfterSent = doc.GetValueAsInt(LaunchKey, "DeleteFileAfterSent", 0) != 0 ? true : false;
      LoadCaptionString(fileName);

      // Icon指定はLaunchキー直下の"Icon"キーで行われる
      // 過去バージョンとの互換性処理
      // 指定されたアイコンもパスがなければ種別を持つ場合は予約場所を検索する
      string folder = Path.GetDirectoryName(fileName);
      this.LoadIcon(fileName, doc, folder);
    }

    /// <summary>
    /// アイコンファイルのロードを行う。
    /// </summary>
    /// <param name="fileName">プロジェクトファイル名</param>
    /// <param name="doc">プロジェクトファイル</param>
    /// <param name="dir">プロジェクトのディレクトリ</param>
    private void LoadIcon(string fileName, IniDocument doc, string dir)
    {
      // An explicit Icon value is stored as it is, without checking that the file exists; only an
      // empty value gets a default path.
      string rawIconFile = doc.GetValueAsString(LaunchKey, "Icon", "");
      if (string.IsNullOrEmpty(rawIconFile))
      {
        // ビルドイン項目の場合
        if (Predefined)
        {
          // For a built-in project file "Mail.ini" the icon is expected at "Mail\icon.png" in a
          // subfolder beside it.
          rawIconFile = dir + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(fileName) + "\\icon.png";
        }
        // ユーザー定義の場合
        else
        {
          // All user projects without an Icon key share a single default icon.
          rawIconFile = SpecialPath.AppInfoFolder + "\\Custom Project\\icon.png";
        }
      }

      IconFile = rawIconFile;
      return;
    }

    /// <summary>
    /// プロジェクトファイルを削除する
    /// </summary>
    public void DeleteProjectFile()
    {
      // Built-in projects may never be deleted; the null project from CreateNullProject also
      // throws here because it is marked Predefined.
      if (Predefined)
      {
        throw new InvalidOperationException();
      }
      if (string.IsNullOrEmpty(ScanSettingFile) || string.IsNullOrEmpty(ProjectFile))
      {
        return;
      }
      // Steps run in order, and an IOException at any step ends the rest silently.
      try
      {
        File.Delete(ProjectFile);
        File.Delete(ScanSettingFile);
        ScanProfile.DeleteSetting(Path.GetDirectoryName(ProjectFile));

        if (File.Exists(CaptionFileName))
        {
          File.Delete(CaptionFileName);
        }
        string dirInfo = Path.GetDirectoryName(CaptionFileName);
        if (Directory.Exists(dirInfo))
        {
          // Directory.Delete without recursion removes only an empty folder; if files remain it
          // throws IOException, which the catch absorbs.
          Directory.Delete(dirInfo);
        }
      }
      catch (IOException)
      {
      }
    }


    /// <summary>
    /// ファイルにプロジェクトの情報を保存する。
    /// </summary>
    /// <param name="document">プロジェクトファイル</param>
    protected override void SaveProperties(IniDocument document)
    {
      // Base keys are written first, then this class adds its own keys to the same document.
      base.SaveProperties(document);
      document.SetValueAsInt(LaunchKey, "OrderHint", OrderHint);
      document.SetValueAsInt(LaunchKey, "DeleteFileAfterSent", DeleteFileAfterSent ? 1 : 0);

      document.SetValueAsString(EventLaunchKey, "Reg", AppRegKey);
      document.SetValueAsString(EventLaunchKey, "Path", AppExeName);
      document.SetValueAsString(EventLaunchKey, "Option", CmdOption);
      document.SetValueAsString(EventLaunchKey, "ProjectAppName", string.Empty);

      // The path is rebuilt from Uid on every save and written back to the project file, so a
      // legacy name read in the constructor is replaced.
      ScanSettingFile = Path.GetDirectoryName(ProjectFile) + Path.DirectorySeparatorChar + Uid.ToString() + ".scp";
      document.SetValueAsString(LaunchKey, "ScanSetting", ScanSettingFile);
      ScanProfile.Save(ScanSettingFile);
    }

    /// <summary>
    /// Windowsレジストリに登録されているアクションが実際にインストールされているかどうかチェックする
    /// </summary>
    /// <returns>アクションが有効であるかどうか</returns>
    private bool ValidateActionIsInstalled()
    {
      try
      {
        string keyStr = this.AppRegKey;
        string pathValue = string.Empty;

        // キーと値が","で区切られている場合、","で分割する
        if (this.AppRegKey.IndexOf(',') >= 0)
        {
          // パスを取得する
          string[] tmpStr = this.AppRegKey.Split(',');
          if (tmpStr.Length == 2)
          {
            keyStr = tmpStr[0];
            pathValue = tmpStr[1];
          }
        }

        // Registry.GetValue returns null when the key is missing and the empty-string default when
        // the value is missing; File.Exists returns false for both.
        string path = (string)Registry.GetValue(keyStr, pathValue, string.Empty);
        return File.Exists(path);

      }
      catch (System.Security.SecurityException)
      {
        // 例外は握りつぶす
      }

      // エラーが発生した場合はfalseにする
      return false;
    }

    /// <summary>
    /// ダミープロジェクトを作成する。
    /// </summary>
    /// <returns></returns>
    public static ProjectInfo CreateNullProject()
    {
      // Stands for "take no action": Id 0 and Guid.Empty mark it, and Predefined guards it against
      // deletion.
      return new ProjectInfo()
      {
        Name = Resources.Label_TakeNoAction,
        Predefined = true,
        Id = 0,
        Uid = Guid.Empty,
        ProjectTypeMask = (int)ProjectType.AllProject,
      };
    }

    /// <summary>
    /// Actionに渡す 追加パラメータをセットする。
    /// </summary>
    /// <param name="key">追加パラメータのキー</param>
    /// <param name="value">追加パラメータの値</param>
    public void SetAttchedActionProperties(string key, object value)
    {
      // 遅延初期化
      if (this.attachedActionProperties == null)
      {
        this.attachedActionProperties = new Dictionary<string, object>();
      }

      // The indexer overwrites an existing key, so setting the same key twice keeps only the last
      // value.
      this.attachedActionProperties[key] = value;
    }

    /// <summary>
    /// Actionに渡す 追加パラメータを取得する。
    /// </summary>
    /// <param name="key">追加パラメータのキー</param>
    /// <returns>追加パラメータの値</returns>
    /// <remarks>
    /// 与えられたキーに対する値が見つからなかった場合、nullを返却する。
    /// </remarks>
    public object GetAttachedActionProperty(string key)
    {
      // Null is returned both when nothing was ever set and when the key is missing, and also when
      // null was stored as the value.
      if (this.attachedActionProperties == null)
      {
        return null;
      }

      if (this.attachedActionProperties.ContainsKey(key))
      {
        return this.attachedActionProperties[key];
      }

      return null;
    }

    /// <summary>
    /// Actionに渡す 追加パラメータのキー情報を返却する。
    /// </summary>
    /// <remarks>
    /// 追加パラメータを初期化している場合、キー情報のコレクションを返却する。
    /// 追加パラメータを初期化していない場合、要素数0のコレクションを返却する。
    /// </remarks>
    public IEnumerable<string> AttachedActionPropertyKeys
    {
      get
      {
        // The keys are produced lazily while the caller enumerates, so changing the properties
        // during enumeration makes the dictionary throw InvalidOperationException.
        if (this.attachedActionProperties != null)
        {
          foreach (string key in this.attachedActionProperties.Keys)
          {
            yield return key;
          }

          yield break;
        }

        yield break;
      }
    }
    #endregion

  }

}
