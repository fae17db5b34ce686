/*
 * Holds one scan profile and moves it between memory and an INI file. The string constructor reads
 * the General and Advanced sections and builds SaveSetting objects from the same file. If the
 * Advanced section names an external profile file, the constructor loads that file's raw text into
 * CustomDSData. Save writes the same keys back, writes CustomDSData to a .ssf file beside the INI
 * file, saves the INI file, and then calls Save on the SaveSetting objects with the same path.
 * GetPaperArea supplies the standard sizes in inches, which Save writes unless the size is user
 * defined or the update is skipped.
 */
using System;
using System.Text;
using System.IO;
namespace DocumentCapture.Core
{
    public class ScanSetting
    {
        // INI file
        private const string GeneralKey = "General";
        /// <summary>
        /// Section names in the INI file. General holds the paper, image and resolution keys, and
        /// Advanced holds the correction flags and the external profile name.
        /// </summary>
        private const string AdvancedKey = "Advanced";
        /// <summary>
        /// The file-reading constructor creates SaveSettings2 only when this section exists in the
        /// file, and Save writes it only when SaveSettings2 is not null.
        /// </summary>
        private const string Save2Key = "Save2";

        // General
        private bool shouldSkipPaperSizeUpdate;
        /// <summary>
        /// Name of the external profile file, read from the Advanced section or set by Save to the
        /// INI file's base name plus .ssf; it may be a bare name or carry a directory.
        /// </summary>
        private string extProfilePath;

        /// <summary>Flag indicating whether the paper size should be kept as set
        /// instead of being taken from the standard paper area when saving.</summary>
        /// <value>true to skip the paper size update.</value>
        public bool ShouldSkipPaperSizeUpdate
        {
            set { shouldSkipPaperSizeUpdate = value; }
            get { return shouldSkipPaperSizeUpdate; }
        }
        protected string ExtProfilePath
        {
            set { this.extProfilePath = value; }
            get { return this.extProfilePath; }
        }

        /// <summary>
        /// Raw INI-formatted text of the external profile, copied and saved whole; in this class
        /// only IsMultiStream parses it, and when it is null or empty Save writes no .ssf file.
        /// </summary>
        public string CustomDSData { set; get; }

        /// <summary>Flag indicating whether document is double stream.</summary>
        /// <value>flag indicating if document type is double stream.</value>
        public bool IsMultiStream
        {
            get
            {
                // With no external profile text there is no stream information, so the result is
                // false.
                if (string.IsNullOrEmpty(CustomDSData))
                {
                    return false;
                }
                // The text is parsed again on every read. The result is true when DualImage or
                // DualImageOutput in ScanSettings is nonzero, e.g. DualImage=0 and
                // DualImageOutput=1 gives true; missing keys count as 0.
                IniDocument iniDoc = new IniDocument();
                iniDoc.CreateFromString(CustomDSData);
                return iniDoc.GetValueAsInt("ScanSettings", "DualImage", 0) != 0 || iniDoc.GetValueAsInt("ScanSettings", "DualImageOutput", 0) != 0;
            }
        }
        public int Id { set; get; }
        public PaperSize PaperSize { set; get; }
        public float PaperWidth { set; get; }
        public float PaperHeight { set; get; }
        public bool DriverUIVisible { set; get; }
        public ImageType ImageType { set; get; }
        public ResolutionIndex ResolutionIndex { set; get; }
        public int Resolution { set; get; }
        public ScanOrientation Orientation { set; get; }
        public ScanOrientation InputOrientation { set; get; }
        public DocumentSource DocumentSource { set; get; }
        public bool TextEnhancement { set; get; }
        public bool Descreening { set; get; }
        public bool Unsharpmask { set; get; }
        public SaveSetting SaveSettings { set; get; }

        // Advanced
        public SaveSetting SaveSettings2 { set; get; }
        public bool RemovePunchHoles { set; get; }
        public bool BlankPageSkip { set; get; }
        public bool CorrectDocumentSkew { set; get; }
        public bool DoubleFeedDetection { set; get; }
        /// <summary>
        /// Only the constructors set this value, and it round-trips through the StrDocType key in
        /// the General section.
        /// </summary>
        public string MivolixScanProfile { private set; get; }
        public ScanProfileType ProfileType { set; get; }
        public int Brightness { set; get; }
        public int Contrast { set; get; }
        public int BWThreshold { set; get; }
        public ImageOption ImageOption { set; get; }

        // Others
        public bool ShowConfirmation { set; get; }

        /// <summary>
        /// The defaults describe A4 colour at the Middle index and 300 dpi, and the width and
        /// height match GetPaperArea(A4). SaveSettings2 stays null, so Save writes no Save2
        /// section, and CustomDSData stays null, so Save writes no .ssf file.
        /// </summary>
        public ScanSetting()
        {
            //  初期値は宣言部で初期化するとここよりも先に行われてしまうため、
            //  宣言部初期化はしないように。
            PaperWidth = 8.27f;
            PaperHeight = 11.69f;
            PaperSize = PaperSize.A4;
            ImageType = ImageType.Color;
            ResolutionIndex = ResolutionIndex.Middle;
            Resolution = 300;
            Orientation = ScanOrientation.Portrait;
            DocumentSource = DocumentSource.Auto;
            SaveSettings = new SaveSetting();
            Id = 0;
            MivolixScanProfile = String.Empty;
            BWThreshold = 120;
        }
        /// <summary>
        /// Copies every setting, giving the new object its own SaveSetting instances; SaveSettings2
        /// is copied only when present and otherwise stays null. Id, ExtProfilePath and
        /// ShouldSkipPaperSizeUpdate are not copied, so the copy starts with Id 0, no external
        /// profile path and the paper size update enabled.
        /// </summary>
        public ScanSetting(ScanSetting setting)
        {
            // Copy Constructor
            SaveSettings = new SaveSetting(setting.SaveSettings);
            if (setting.SaveSettings2 != null)
            {
                SaveSettings2 = new SaveSetting(setting.SaveSettings2);
            }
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
            CustomDSData = setting.CustomDSData;
        }
        /// <summary>
        /// INIファイルから読み込んで生成
        /// </summary>
        /// <param name="file"></param>
        public ScanSetting(string file)
        {
            // SaveSettings is always built from the file. SaveSettings2 is built only when a Save2
            // section exists, so it stays null otherwise.
            SaveSettings = new SaveSetting(file);
            IniDocument iniDoc = new IniDocument();
            iniDoc.Load(file);
            if (iniDoc.HasSection(Save2Key))
            {
                SaveSettings2 = new SaveSetting(file, Save2Key);
            }
            // Missing keys fall back to the defaults given here, such as enum value 0 and
            // Resolution 200. These are not the parameterless constructor's values, and the
            // integers are cast to the enums without a range check.
            PaperSize = (PaperSize)iniDoc.GetValueAsInt(GeneralKey, "DocSize", 0);
            PaperWidth = (float)iniDoc.GetValueAsDouble(GeneralKey, "Width", 8.26f);
            PaperHeight = (float)iniDoc.GetValueAsDouble(GeneralKey, "Height", 11.67f);
            // Booleans are stored as integers, and any nonzero value reads as true, e.g. ShowUI=2
            // gives true.
            DriverUIVisible = iniDoc.GetValueAsInt(GeneralKey, "ShowUI", 0) == 0 ? false : true;
            ImageType = (ImageType)iniDoc.GetValueAsInt(GeneralKey, "ImageType", 0);
            ResolutionIndex = (ResolutionIndex)iniDoc.GetValueAsInt(GeneralKey, "QualityIndex", 0);
            Resolution = iniDoc.GetValueAsInt(GeneralKey, "Resolution", 200);
            Orientation = (ScanOrientation)iniDoc.GetValueAsInt(GeneralKey, "Orientation", 0);
            InputOrientation = (ScanOrientation)iniDoc.GetValueAsInt(GeneralKey, "InputOrientation", 0);
            DocumentSource = (DocumentSource)iniDoc.GetValueAsInt(GeneralKey, "DocSource", 0);
            MivolixScanProfile = iniDoc.GetValueAsString(GeneralKey, "StrDocType", string.Empty);
            ProfileType = (ScanProfileType)iniDoc.GetValueAsInt(GeneralKey, "DocType", 0);
            Brightness = iniDoc.GetValueAsInt(GeneralKey, "Brightness", 0);
            Contrast = iniDoc.GetValueAsInt(GeneralKey, "Contrast", 0);
            BWThreshold = iniDoc.GetValueAsInt(GeneralKey, "BWThreshold", 120);
            ImageOption = (ImageOption)iniDoc.GetValueAsInt(GeneralKey, "ImageOption", 0);
            ShowConfirmation = iniDoc.GetValueAsInt(GeneralKey, "ShowConfirmation", 0) == 0 ? false : true;
            // TextEnhancement is stored under the ADE key and Descreening under the Descreen key.
            Unsharpmask = iniDoc.GetValueAsInt(AdvancedKey, "UnsharpMask", 0) == 0 ? false : true;
            TextEnhancement = iniDoc.GetValueAsInt(AdvancedKey, "ADE", 0) == 0 ? false : true;
            Descreening = iniDoc.GetValueAsInt(AdvancedKey, "Descreen", 0) == 0 ? false : true;
            CorrectDocumentSkew = iniDoc.GetValueAsInt(AdvancedKey, "CorrectDocumentSkew", 0) == 0 ? false : true;
            BlankPageSkip = iniDoc.GetValueAsInt(AdvancedKey, "BlankPageSkip", 0) == 0 ? false : true;
            RemovePunchHoles = iniDoc.GetValueAsInt(AdvancedKey, "RemovePunchHoles", 0) == 0 ? false : true;
            DoubleFeedDetection = iniDoc.GetValueAsInt(AdvancedKey, "DoubleFeedDetection", 0) == 0 ? false : true;

            // A name without a directory is resolved against the INI file's folder, e.g. file
            // C:\p\a.ini with a.ssf loads C:\p\a.ssf, while a path with a directory is used as
            // given. ExtProfilePath itself keeps the bare name.
            ExtProfilePath = iniDoc.GetValueAsString(AdvancedKey, "ExtProfilePath", string.Empty);
            if (!string.IsNullOrEmpty(ExtProfilePath))
            {
                string fullPath = ExtProfilePath;
                if (string.IsNullOrEmpty(Path.GetDirectoryName(ExtProfilePath)))
                {
                    fullPath = Path.Combine(Path.GetDirectoryName(file), ExtProfilePath);
                }
                // If the file does not exist, CustomDSData stays null and IsMultiStream reports
                // false.
                LoadCustomDSData(fullPath);
            }
        }

        /// <summary>
        /// Builds a fresh INI document, so the file holds only the keys written here. The order is:
        /// the .ssf side file, then the INI file, then the SaveSetting objects with the same path.
        /// </summary>
        public void Save(string file)
        {
            IniDocument iniDoc = new IniDocument();
            iniDoc.SetValueAsInt(GeneralKey, "DocSize", (int)PaperSize);
            // Standard sizes are written from GetPaperArea and ignore PaperWidth and PaperHeight,
            // e.g. Letter saves 8.5 by 11. UserDefined, or any size while
            // ShouldSkipPaperSizeUpdate is set, keeps the stored width and height.
            if (PaperSize != PaperSize.UserDefined && !ShouldSkipPaperSizeUpdate)
            {
                DcRectangleF paperArea = GetPaperArea(PaperSize);
                iniDoc.SetValueAsDouble(GeneralKey, "Width", paperArea.Width);
                iniDoc.SetValueAsDouble(GeneralKey, "Height", paperArea.Height);
            }
            else
            {
                iniDoc.SetValueAsDouble(GeneralKey, "Width", PaperWidth);
                iniDoc.SetValueAsDouble(GeneralKey, "Height", PaperHeight);
            }
            iniDoc.SetValueAsInt(GeneralKey, "ShowUI", DriverUIVisible ? 1 : 0);
            iniDoc.SetValueAsInt(GeneralKey, "ImageType", (int)ImageType);
            iniDoc.SetValueAsInt(GeneralKey, "QualityIndex", (int)ResolutionIndex);
            iniDoc.SetValueAsInt(GeneralKey, "Resolution", Resolution);
            iniDoc.SetValueAsInt(GeneralKey, "Orientation", (int)Orientation);
            iniDoc.SetValueAsInt(GeneralKey, "InputOrientation", (int)InputOrientation);
            iniDoc.SetValueAsInt(GeneralKey, "DocSource", (int)DocumentSource);
            iniDoc.SetValueAsString(GeneralKey, "StrDocType", MivolixScanProfile);
            iniDoc.SetValueAsInt(GeneralKey, "DocType", (int)ProfileType);
            iniDoc.SetValueAsInt(GeneralKey, "Brightness", Brightness);
            iniDoc.SetValueAsInt(GeneralKey, "Contrast", Contrast);
            iniDoc.SetValueAsInt(GeneralKey, "BWThreshold", BWThreshold);
            iniDoc.SetValueAsInt(GeneralKey, "ImageOption", (int)ImageOption);
            iniDoc.SetValueAsInt(GeneralKey, "ShowConfirmation", ShowConfirmation ? 1 : 0);

            iniDoc.SetValueAsInt(AdvancedKey, "UnsharpMask", Unsharpmask ? 1 : 0);
            iniDoc.SetValueAsInt(AdvancedKey, "ADE", TextEnhancement ? 1 : 0);
            iniDoc.SetValueAsInt(AdvancedKey, "Descreen", Descreening ? 1 : 0);
            iniDoc.SetValueAsInt(AdvancedKey, "CorrectDocumentSkew", CorrectDocumentSkew ? 1 : 0);
            iniDoc.SetValueAsInt(AdvancedKey, "BlankPageSkip", BlankPageSkip ? 1 : 0);
            iniDoc.SetValueAsInt(AdvancedKey, "RemovePunchHoles", RemovePunchHoles ? 1 : 0);
            iniDoc.SetValueAsInt(AdvancedKey, "DoubleFeedDetection", DoubleFeedDetection ? 1 : 0);

            // The side file is always named after the INI file, e.g. D:\s\scan1.ini records
            // scan1.ssf and writes D:\s\scan1.ssf. Storing only the name makes the loader look for
            // the file next to the INI file.
            ExtProfilePath = Path.GetFileNameWithoutExtension(file) + ".ssf";
            iniDoc.SetValueAsString(AdvancedKey, "ExtProfilePath", ExtProfilePath);
            // When CustomDSData is empty, no .ssf file is written and an earlier one is removed, but
            // ExtProfilePath is still recorded; on load the file is then absent and CustomDSData
            // stays null.
            SaveCustomDSData(Path.Combine(Path.GetDirectoryName(file), Path.GetFileNameWithoutExtension(file) + ".ssf"));

            iniDoc.Save(file);

            SaveSettings.Save(file);
            if (SaveSettings2 != null)
            {
                SaveSettings2.Save(file, Save2Key);
            }
        }

        /// <summary>
        /// Reads the whole file with the system ANSI code page unless a byte order mark names
        /// another encoding. A missing file or an IOException leaves CustomDSData unchanged.
        /// </summary>
        public void LoadCustomDSData(string profilePath)
        {
            try
            {
                if (!File.Exists(profilePath))
                {
                    return;
                }
                using (StreamReader sr = new StreamReader(profilePath, Encoding.Default, true))
                {
                    CustomDSData = sr.ReadToEnd();
                }
            }
            catch (IOException) { }
        }

        /// <summary>
        /// Overwrites the file using the same system ANSI code page the loader assumes. An
        /// IOException is passed on, so Save stops before it writes the INI file.
        /// </summary>
        private void SaveCustomDSData(string profilePath)
        {
            if (string.IsNullOrEmpty(CustomDSData))
            {
                if (File.Exists(profilePath))
                {
                    File.Delete(profilePath);
                }
                return;
            }
            using (StreamWriter sw = new StreamWriter(profilePath, false, Encoding.Default))
            {
                sw.Write(CustomDSData);
            }
        }

        /// <summary>
        /// Maps the argument, not the ResolutionIndex property, to dpi: High gives 600, Middle 300,
        /// Low 200, and Custom returns the Resolution property. Any other value gives 300.
        /// </summary>
        public int GetResolutionValue(ResolutionIndex resolutionIndex)
        {
            switch (resolutionIndex)
            {
                case ResolutionIndex.Custom:
                    return Resolution;
                case ResolutionIndex.High:
                    return 600;
                case ResolutionIndex.Low:
                    return 200;
                case ResolutionIndex.Middle:
                    return 300;
            }
            return 300;
        }
        /// <summary>
        /// Returns the paper size in inches at offset 0,0, e.g. B4 gives 10.12 by 14.33. AutoDetect
        /// and any size without its own case fall back to A4.
        /// </summary>
        public static DcRectangleF GetPaperArea(PaperSize paperSize)
        {
            switch (paperSize)
            {
                case PaperSize.A3:
                    return new DcRectangleF(0, 0, 11.69f, 16.54f);
                case PaperSize.A4:
                    return new DcRectangleF(0, 0, 8.27f, 11.69f);
                case PaperSize.A5:
                    return new DcRectangleF(0, 0, 5.83f, 8.27f);
                case PaperSize.A6:
                    return new DcRectangleF(0, 0, 4.13f, 5.83f);
                case PaperSize.AutoDetect:
                    return new DcRectangleF(0, 0, 8.27f, 11.69f);
                case PaperSize.B4:
                    return new DcRectangleF(0, 0, 10.12f, 14.33f);
                case PaperSize.B5:
                    return new DcRectangleF(0, 0, 7.17f, 10.12f);
                case PaperSize.Legal:
                    return new DcRectangleF(0, 0, 8.5, 14);
                case PaperSize.Letter:
                    return new DcRectangleF(0, 0, 8.5, 11);
                case PaperSize.Tabloid:
                    return new DcRectangleF(0, 0, 11, 17);
                default:
                    return new DcRectangleF(0, 0, 8.27f, 11.69f);
            }
        }
        /// <summary>Delete external setting file if exist.</summary>
        /// <param name="basePath">basePath is base path of ProjectStockage directory.</param>
        internal void DeleteSetting(string basePath)
        {
            // 外部設定ファイルが存在すれば削除する
            if (!string.IsNullOrEmpty(ExtProfilePath))
            {
                // パス情報が含まれてなかったら設定格納領域のパスを付加する
                string profPath = ExtProfilePath;
                // A bare file name is resolved under basePath rather than beside an INI file, e.g.
                // basePath C:\st and scan1.ssf delete C:\st\scan1.ssf. With no ExtProfilePath
                // nothing is deleted, and exceptions from File.Delete are not caught.
                if (string.IsNullOrEmpty(Path.GetDirectoryName(profPath)))
                {
                    profPath = Path.Combine(basePath, ExtProfilePath);
                }
                if (File.Exists(profPath))
                {
                    File.Delete(profPath);
                }
            }
        }
    }
}
