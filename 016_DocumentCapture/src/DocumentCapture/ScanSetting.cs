/*
 * Holds the parameters for one scan job, such as paper size, color mode, resolution, feed source,
 * tone and correction switches, and saves or restores them as INI keys in General and Advanced
 * sections. Raw driver data in CustomDSData goes into a companion .ssf file. Save records that
 * file's bare name under Advanced, and the file constructor resolves the name against the INI
 * file's folder to read the data back. Two SaveSetting objects are written to the same INI path,
 * the second only when present, and DeleteSetting later removes the .ssf. GetPaperArea and
 * GetResolutionValue turn paper and resolution presets into concrete values.
 */
namespace DocumentCapture
{
    using System;
    using System.IO;

    /// <summary>
    /// Mutable value type pairing a width and a height with no validation; being a struct, each
    /// assignment copies it, so changing a copy leaves the original unchanged.
    /// </summary>
    public struct DcSizeF
    {
        private float width;
        private float height;

        public DcSizeF(float width, float height)
        {
            this.width = width;
            this.height = height;
        }

        public float Height
        {
            get { return height; }
            set { height = value; }
        }

        public float Width
        {
            get { return width; }
            set { width = value; }
        }
    }

    /// <summary>
    /// Everything lives in memory until Save or the file constructor runs;
    /// ShouldSkipPaperSizeUpdate and Id are never written to or read from a file, so they reset to
    /// their defaults after a save and reload.
    /// </summary>
    public class ScanSetting 
    {
        /// <summary>
        /// Section names shared by Save and the file constructor; changing one makes files written
        /// under the old name load with fallback values.
        /// </summary>
        private const string GeneralKey = "General";
        private const string AdvancedKey = "Advanced";
        /// <summary>
        /// Whether this section exists in a loaded file is the only thing that decides if
        /// SaveSettings2 is created.
        /// </summary>
        private const string Save2Key = "Save2";

        /// <summary>
        /// ページ属性GUIを使用して取り込み時の用紙サイズ情報で上書きされるのを防ぐか
        /// </summary>
        public bool ShouldSkipPaperSizeUpdate { get; set; }

        /// <summary>
        /// 2ストリームイメージであるかどうかを取得する
        /// </summary>
        public bool IsMultiStream
        {
            // Parses CustomDSData as INI text on every read, so the result follows any later
            // change to CustomDSData with nothing cached.
            get
            {
                if (String.IsNullOrEmpty(CustomDSData))
                {
                    return false;
                }
                else
                {
                    // Chromaを有効にしているカスタム設定の場合2ストリームフラグが1になっている事が確定しているので
                    // 設定ファイルのフラグで判定してもスキャナ装置での判定と齟齬は発生しない。
                    // 何も設定されていない場合は0が返却されるので問題なし
                    IniDocument setting = new IniDocument();
                    setting.CreateFromString(this.CustomDSData);
                    // Either flag being nonzero is enough: DualImage=0 with DualImageOutput=1
                    // gives true, and both 0 gives false.
                    return (setting.GetValueAsInt("ScanSettings", "DualImage") != 0) || (setting.GetValueAsInt("ScanSettings", "DualImageOutput") != 0);
                }
            }
        }

        /// <summary>
        /// ldjが生成した設定ファイルのパス
        /// </summary>
        protected string ExtProfilePath { get; set; }        
        
        /// <summary>
        /// MivolixScanCustomData用のカスタム設定データ
        /// </summary>
        public string CustomDSData { get; set; }
        
        public int Id { get; set; }

        /// <summary>
        /// 用紙サイズタイプ
        /// </summary>
        public PaperSize PaperSize { get; set; }

        /// <summary>
        /// 用紙サイズ幅
        /// </summary>
        public float PaperWidth { get; set; }

        /// <summary>
        /// 用紙サイズ高さ
        /// </summary>
        public float PaperHeight { get; set; }

        /// <summary>
        /// ドライバUI表示の有無
        /// </summary>
        public bool DriverUIVisible { get; set; }

        /// <summary>
        /// 画像タイプ
        /// </summary>
        public ImageType ImageType { get; set; }

        /// <summary>
        /// 解像度の指定タイプ
        /// </summary>
        public ResolutionIndex ResolutionIndex { get; set; }

        /// <summary>
        /// 解像度
        /// </summary>
        public int Resolution { get; set; }

        /// <summary>
        /// 回転属性(出力イメージを定義)
        /// </summary>
        public ScanOrientation Orientation { get; set; }

        /// <summary>
        /// 入力属性
        /// </summary>
        public ScanOrientation InputOrientation { get; set; }

        /// <summary>
        /// 原稿源
        /// </summary>
        public DocumentSource DocumentSource { get; set; }

        /// <summary>
        /// テキスト拡張（TPU Hi-res)
        /// </summary>
        public bool TextEnhancement { get; set; }

        /// <summary>
        /// 網点処理(TPU)
        /// </summary>
        public bool Descreening { get; set; }

        /// <summary>
        /// アンシャープマスク
        /// </summary>
        public bool Unsharpmask { get; set; }

        /// <summary>
        /// イメージ保存の設定
        /// </summary>
        public SaveSetting SaveSettings { get; set; }

        /// <summary>
        /// PDF出力時のセパレーターの保存設定
        /// </summary>
        public SaveSetting SaveSettings2 { get; set; }

        /// <summary>
        /// パンチ穴を除去（回転イメージを出力）
        /// </summary>
        public bool RemovePunchHoles { get; set; }
        
        /// <summary>
        /// 白紙ページか否か
        /// </summary>
        public bool BlankPageSkip { get; set; }
        
        /// <summary>
        /// 傾いている原稿を自動補正
        /// </summary>
        public bool CorrectDocumentSkew { get; set; }

        /// <summary>
        /// 重送検知機能の有効/無効
        /// </summary>
        public bool DoubleFeedDetection { get; set; }

        /// <summary>
        /// Mivolix Scan 設定名
        /// </summary>
        public string MivolixScanProfile { get; private set; }

        /// <summary>
        /// スキャンプロファイルタイプ
        /// </summary>
        public ScanProfileType ProfileType { get; set; }

        /// <summary>
        /// 明るさ
        /// </summary>
        public int Brightness { get; set; }
        
        /// <summary>
        /// コントラスト
        /// </summary>
        public int Contrast { get; set; }
        
        /// <summary>
        /// 2値化閾値
        /// </summary>
        public int BWThreshold { get; set; }

        /// <summary>
        /// 強調/抑制色
        /// </summary>
        public ImageOption ImageOption { get; set; }

        /// <summary>
        /// スキャン開始前に確認ダイアログを表示
        /// </summary>
        public bool ShowConfirmation { get; set; }

        /// <summary>
        /// ScanSettingクラスのインスタンスを初期化
        /// </summary>
        public ScanSetting()
        {
            // These equal the GetPaperArea values for A4, so a fresh instance writes the same
            // width and height whether or not ShouldSkipPaperSizeUpdate is set.
            PaperWidth = 8.27f;
            PaperHeight = 11.69f;
            PaperSize = PaperSize.A4;
            ImageType = ImageType.Color;
            // Middle with 300 agrees with GetResolutionValue, which also yields 300 for Middle.
            ResolutionIndex = ResolutionIndex.Middle;
            Resolution = 300;
            Orientation = ScanOrientation.Portrait;
            DocumentSource = DocumentSource.Auto;
            // SaveSettings always exists after this constructor while SaveSettings2 stays null, so
            // Save writes no Save2 section for a new instance.
            SaveSettings = new SaveSetting();
            Id = 0;
            MivolixScanProfile = String.Empty;
            // Same 120 the file constructor uses when BWThreshold is absent.
            BWThreshold = 120;
        }

        /// <summary>
        /// 設定を複製してScanSettingクラスのインスタンスを初期化
        /// </summary>
        public ScanSetting(ScanSetting setting)
        {
            // New SaveSetting objects are built from the source's, so the copy does not share
            // those instances; a null SaveSettings2 stays null.
            SaveSettings = new SaveSetting(setting.SaveSettings);
            if (setting.SaveSettings2 != null)
            {
                SaveSettings2 = new SaveSetting(setting.SaveSettings2);
            }
            // Id, ExtProfilePath and ShouldSkipPaperSizeUpdate are not copied: the copy starts
            // with Id 0, no ExtProfilePath and the flag false, so DeleteSetting on it does nothing
            // until Save or a load sets the path.
            PaperSize = setting.PaperSize;
            PaperWidth = setting.PaperWidth;
            PaperHeight = setting.PaperHeight;
            DriverUIVisible = setting.DriverUIVisible;
            ImageType = setting.ImageType;
            ResolutionIndex = setting.ResolutionIndex;
            Resolution = setting.Resolution;
            Orientation = setting.Orientation;
            InputOrientation = setting.InputOrientation;
            DocumentSource = setting.DocumentSource;
            MivolixScanProfile = setting.MivolixScanProfile;
            ProfileType = setting.ProfileType;
            Brightness = setting.Brightness;
            Contrast = setting.Contrast;
            BWThreshold = setting.BWThreshold;
            ImageOption = setting.ImageOption;
            ShowConfirmation = setting.ShowConfirmation;
            Unsharpmask = setting.Unsharpmask;
            TextEnhancement = setting.TextEnhancement;
            Descreening = setting.Descreening;
            CorrectDocumentSkew = setting.CorrectDocumentSkew;
            BlankPageSkip = setting.BlankPageSkip;
            RemovePunchHoles = setting.RemovePunchHoles;
            DoubleFeedDetection = setting.DoubleFeedDetection;
            // Copying the string gives the copy the same IsMultiStream answer as the source.
            CustomDSData = setting.CustomDSData;
        }

        /// <summary>
        /// 既存の保存済み設定を読み込みScanSettingクラスのインスタンスを初期化
        /// </summary>
        /// <param name="file">読み込む設定のパス</param>
        public ScanSetting(string file)
        {
            // SaveSettings reads its own keys from the same INI file that the scan keys below come
            // from.
            SaveSettings = new SaveSetting(file);
            IniDocument document = new IniDocument();
            document.Load(file);
            if (document.HasSection(Save2Key))
            {
                SaveSettings2 = new SaveSetting(file, Save2Key);
            }
            // Integers are cast to enums without range checks, so an unknown DocSize such as 42
            // becomes an undefined PaperSize, which GetPaperArea and Save then treat as A4.
            PaperSize = (PaperSize)document.GetValueAsInt(GeneralKey, "DocSize");
            // The fallbacks apply only when the keys are absent; Save always writes both Width and
            // Height.
            PaperWidth = (float)document.GetValueAsDouble(GeneralKey, "Width", 8.26f);
            PaperHeight = (float)document.GetValueAsDouble(GeneralKey, "Height", 11.67f);
            DriverUIVisible = document.GetValueAsInt(GeneralKey, "ShowUI", 0) != 0;
            ImageType = (ImageType)document.GetValueAsInt(GeneralKey, "ImageType");
            ResolutionIndex = (ResolutionIndex)document.GetValueAsInt(GeneralKey, "QualityIndex");
            // An absent Resolution loads as 200, unlike the 300 a new instance starts with;
            // GetResolutionValue reads it only for the Custom preset.
            Resolution = document.GetValueAsInt(GeneralKey, "Resolution", 200);
            Orientation = (ScanOrientation)document.GetValueAsInt(GeneralKey, "Orientation");
            InputOrientation = (ScanOrientation)document.GetValueAsInt(GeneralKey, "InputOrientation");
            DocumentSource = (DocumentSource)document.GetValueAsInt(GeneralKey, "DocSource");
            // MivolixScanProfile has a private setter, and only the constructors assign it, so it
            // changes nowhere else in this class.
            MivolixScanProfile = document.GetValueAsString(GeneralKey, "StrDocType", String.Empty);
            ProfileType = (ScanProfileType)document.GetValueAsInt(GeneralKey, "DocType");
            Brightness = document.GetValueAsInt(GeneralKey, "Brightness");
            Contrast = document.GetValueAsInt(GeneralKey, "Contrast");
            BWThreshold = document.GetValueAsInt(GeneralKey, "BWThreshold", 120);
            ImageOption = (ImageOption)document.GetValueAsInt(GeneralKey, "ImageOption");
            ShowConfirmation = document.GetValueAsInt(GeneralKey, "ShowConfirmation") != 0;
            Unsharpmask = document.GetValueAsInt(AdvancedKey, "UnsharpMask") != 0;
            TextEnhancement = document.GetValueAsInt(AdvancedKey, "ADE") != 0;
            Descreening = document.GetValueAsInt(AdvancedKey, "Descreen") != 0;
            CorrectDocumentSkew = document.GetValueAsInt(AdvancedKey, "CorrectDocumentSkew") != 0;
            BlankPageSkip = document.GetValueAsInt(AdvancedKey, "BlankPageSkip") != 0;
            RemovePunchHoles = document.GetValueAsInt(AdvancedKey, "RemovePunchHoles") != 0;
            DoubleFeedDetection = document.GetValueAsInt(AdvancedKey, "DoubleFeedDetection") != 0;
            // Kept on the instance so DeleteSetting can later find the .ssf file.
            ExtProfilePath = document.GetValueAsString(AdvancedKey, "ExtProfilePath", String.Empty);
            if (!String.IsNullOrEmpty(ExtProfilePath))
            {
                string dsDataFile = ExtProfilePath;
                // A bare file name, as Save writes, is taken relative to the INI file's folder:
                // file C:\jobs\a.ini with ExtProfilePath a.ssf gives C:\jobs\a.ssf, while a value
                // with a folder part is used unchanged.
                if (String.IsNullOrEmpty(Path.GetDirectoryName(ExtProfilePath)))
                {
                    dsDataFile = Path.Combine(Path.GetDirectoryName(file), ExtProfilePath);
                }
                // When the .ssf is missing, CustomDSData stays null and IsMultiStream returns
                // false.
                LoadCustomDSData(dsDataFile);
            }
        }

        /// <summary>
        /// 指定したパスに設定を保存
        /// </summary>
        /// <param name="file">保存先のパス</param>
        public void Save(string file)
        {
            // Starts from an empty document, so only the keys set below are written by this
            // instance.
            IniDocument document = new IniDocument();
            document.SetValueAsInt(GeneralKey, "DocSize", (int)PaperSize);
            // Named presets write their table size, not the properties: PaperSize Letter writes
            // 8.5 by 11 even if PaperWidth holds 5. UserDefined, or the skip flag, writes
            // PaperWidth and PaperHeight as they are.
            if ((PaperSize != PaperSize.UserDefined) && !ShouldSkipPaperSizeUpdate)
            {
                // PaperWidth and PaperHeight themselves are left unchanged on this path.
                DcRectangleF paperArea = GetPaperArea(PaperSize);
                document.SetValueAsDouble(GeneralKey, "Width", paperArea.Width);
                document.SetValueAsDouble(GeneralKey, "Height", paperArea.Height);
            }
            else
            {
                document.SetValueAsDouble(GeneralKey, "Width", PaperWidth);
                document.SetValueAsDouble(GeneralKey, "Height", PaperHeight);
            }
            document.SetValueAsInt(GeneralKey, "ShowUI", DriverUIVisible ? 1 : 0);
            document.SetValueAsInt(GeneralKey, "ImageType", (int)ImageType);
            document.SetValueAsInt(GeneralKey, "QualityIndex", (int)ResolutionIndex);
            document.SetValueAsInt(GeneralKey, "Resolution", Resolution);
            document.SetValueAsInt(GeneralKey, "Orientation", (int)Orientation);
            document.SetValueAsInt(GeneralKey, "InputOrientation", (int)InputOrientation);
            document.SetValueAsInt(GeneralKey, "DocSource", (int)DocumentSource);
            document.SetValueAsString(GeneralKey, "StrDocType", MivolixScanProfile);
            document.SetValueAsInt(GeneralKey, "DocType", (int)ProfileType);
            document.SetValueAsInt(GeneralKey, "Brightness", Brightness);
            document.SetValueAsInt(GeneralKey, "Contrast", Contrast);
            document.SetValueAsInt(GeneralKey, "BWThreshold", BWThreshold);
            document.SetValueAsInt(GeneralKey, "ImageOption", (int)ImageOption);
            document.SetValueAsInt(GeneralKey, "ShowConfirmation", ShowConfirmation ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "UnsharpMask", Unsharpmask ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "ADE", TextEnhancement ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "Descreen", Descreening ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "CorrectDocumentSkew", CorrectDocumentSkew ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "BlankPageSkip", BlankPageSkip ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "RemovePunchHoles", RemovePunchHoles ? 1 : 0);
            document.SetValueAsInt(AdvancedKey, "DoubleFeedDetection", DoubleFeedDetection ? 1 : 0);
            // ExtProfilePath becomes a bare name, so saving C:\jobs\a.ini records a.ssf and the
            // file constructor resolves it back beside the INI file.
            ExtProfilePath = Path.GetFileNameWithoutExtension(file) + ".ssf";
            document.SetValueAsString(AdvancedKey, "ExtProfilePath", ExtProfilePath);
            // The key is written even though SaveCustomDSData writes nothing when CustomDSData is
            // empty, so it can name a file that does not exist; loading tolerates that through its
            // File.Exists check.
            SaveCustomDSData(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".ssf"));
            // Both SaveSetting objects write to this same path after the scan keys; the file
            // constructor reads all of them back from that one file.
            document.Save(file);
            SaveSettings.Save(file);

            if (SaveSettings2 != null)
            {
                SaveSettings2.Save(file, Save2Key);
            }
        }

        /// <summary>
        /// カスタム設定データを読み込む
        /// </summary>
        /// <param name="profilePath">設定ファイルのパス</param>
        public void LoadCustomDSData(string profilePath)
        {
            // Reads the whole file into CustomDSData as text. A missing file or an IOException
            // leaves CustomDSData as it was, while other exceptions, such as
            // UnauthorizedAccessException, reach the caller.
            try
            {
                if (!File.Exists(profilePath))
                {
                    return;
                }
                // Encoding.Default is the system ANSI code page, but a byte order mark in the file
                // takes precedence because detection is enabled.
                using (StreamReader reader = new StreamReader(profilePath, System.Text.Encoding.Default, true))
                {
                    CustomDSData = reader.ReadToEnd();
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>
        /// カスタム設定データを保存する
        /// </summary>
        /// <param name="profilePath">設定ファイルのパス</param>
        private void SaveCustomDSData(string profilePath)
        {
            // A null or empty CustomDSData writes no file and removes any existing one at this
            // path.
            if (String.IsNullOrEmpty(CustomDSData))
            {
                if (File.Exists(profilePath))
                {
                    File.Delete(profilePath);
                }
                return;
            }
            try
            {
                // Overwrites the file in the system code page, matching the reader's default, so
                // non-ASCII text round-trips only on machines sharing that code page.
                using (StreamWriter writer = new StreamWriter(profilePath, false, System.Text.Encoding.Default))
                {
                    writer.Write(CustomDSData);
                }
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// 解像度の値を取得
        /// </summary>
        /// <param name="resolutionIndex">解像度タイプ</param>
        public int GetResolutionValue(ResolutionIndex resolutionIndex)
        {
            // Maps the argument, not this instance's ResolutionIndex; only Custom reads instance
            // state.
            switch (resolutionIndex)
            {
                case ResolutionIndex.Custom:
                    // Custom returns the stored Resolution as is, e.g. 400 gives 400, with no
                    // range check.
                    return Resolution;
                case ResolutionIndex.High:
                    return 600;
                case ResolutionIndex.Low:
                    return 200;
                case ResolutionIndex.Middle:
                // Middle shares the default branch, so an undefined index also yields 300.
                default:
                    return 300;
            }
        }

        /// <summary>
        /// 指定した用紙サイズの幅と高さを返す
        /// </summary>
        /// <param name="paperSize">用紙タイプ</param>
        public static DcRectangleF GetPaperArea(PaperSize paperSize)
        {
            // Static table of preset sizes with the origin at 0,0 and width smaller than height
            // for every entry.
            switch (paperSize)
            {
                case PaperSize.A4:
                // The default branch covers UserDefined, MaxSize and undefined values, all
                // returning the A4 size.
                default:
                    return new DcRectangleF(0, 0, 8.27f, 11.69f);
                case PaperSize.Letter:
                    return new DcRectangleF(0, 0, 8.5f, 11);
                case PaperSize.Legal:
                    return new DcRectangleF(0, 0, 8.5f, 14);
                case PaperSize.A5:
                    return new DcRectangleF(0, 0, 5.83f, 8.27f);
                case PaperSize.B5:
                    return new DcRectangleF(0, 0, 7.17f, 10.12f);
                case PaperSize.Tabloid:
                    return new DcRectangleF(0, 0, 11, 17);
                case PaperSize.B4:
                    return new DcRectangleF(0, 0, 10.12f, 14.33f);
                case PaperSize.A3:
                    return new DcRectangleF(0, 0, 11.69f, 16.54f);
                case PaperSize.A6:
                    return new DcRectangleF(0, 0, 4.13f, 5.83f);
                // AutoDetect has no size of its own and returns the A4 size as well.
                case PaperSize.AutoDetect:
                    return new DcRectangleF(0, 0, 8.27f, 11.69f);
            }
        }

        /// <summary>
        /// ldjが作成した設定を削除する
        /// </summary>
        /// <param name="basePath">設定ファイルのパス</param>
        internal void DeleteSetting(string basePath)
        {
            // Removes only the .ssf companion named by ExtProfilePath; the INI file itself is not
            // touched here.
            if (!String.IsNullOrEmpty(ExtProfilePath))
            {
                string dsDataFile = ExtProfilePath;
                if (String.IsNullOrEmpty(Path.GetDirectoryName(dsDataFile)))
                {
                    // basePath is used as a folder, not a file path: basePath C:\jobs with a.ssf
                    // deletes C:\jobs\a.ssf.
                    dsDataFile = Path.Combine(basePath, ExtProfilePath);
                }
                if (File.Exists(dsDataFile))
                {
                    // File.Delete exceptions, such as an IOException for a file in use, are not
                    // caught here and reach the caller.
                    File.Delete(dsDataFile);
                }
            }
        }
    }
}
