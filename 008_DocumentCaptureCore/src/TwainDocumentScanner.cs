/*
 * Declares the shared value types of the scanning code. These are enums for barcode kinds,
 * blank-page levels, date and time formats, paper sources and sizes, colour depth, OCR fonts and
 * characters, resolution, save format, orientation, profile, sub-folder and folder choices. It
 * also declares the interfaces that file-name settings, image filters and naming items implement
 * to clone themselves and save or load through a settings file. Enums marked DataContract and
 * EnumMember can pass through DataContractSerializer by member name, while SaveSetting stores its
 * enums as ints, so members must keep their numbers. In ScanOrientation, Portrait and
 * Orientation_0 share 0 and Landscape and Orientation_270 share 1, so each pair compares equal and
 * converting the number back can give either name; PaperSize uses -1 for MaxSize.
 */
namespace DocumentCapture.Core
{
    using System;

    #region Common Types

    /// <summary>
    /// バーコードタイプを示す
    /// </summary>
    [System.Flags]
    [System.Runtime.Serialization.DataContract]
    public enum BarcodeType
    {
        /// <summary>
        /// None is 0 and every other member owns one bit, so a set of types fits in one int. For
        /// example, CODE128 | QR is 2 | 32 = 34, and (value &amp; QR) != 0 tests for QR.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        None = 0,
        /// <summary>
        /// CODABAR
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        CODABAR = 1 << 0,
        /// <summary>
        /// CODE128
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        CODE128 = 1 << 1,
        /// <summary>
        /// CODE39
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        CODE39 = 1 << 2,
        /// <summary>
        /// UPC
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        UPC = 1 << 3,
        /// <summary>
        /// ITF
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ITF = 1 << 4,
        /// <summary>
        /// QR Code
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        QR = 1 << 5,
        /// <summary>
        /// PDF417 
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        PDF417 = 1 << 6,
    }

    /// <summary>
    /// 白紙判定レベル
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum BlankPageDetectionLevel
    {
        /// <summary>
        /// OFF
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Off,
        /// <summary>
        /// Low
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Low,
        /// <summary>
        /// Middle
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Middle,
        /// <summary>
        /// High
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        High
    }

    /// <summary>
    ///  日付のフォーマット
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum DateFormat
    {
        /// <summary>
        /// YYYYMMDD
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        YYYYMMDD,
        /// <summary>
        /// MMDDYYYY
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        MMDDYYYY,
        /// <summary>
        /// DDMMYYYY
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        DDMMYYYY,
        /// <summary>
        /// "YYYY/MM/DD"
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        YYYY_MM_DD,
        /// <summary>
        /// "MM/DD/YYYY"
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        MM_DD_YYYY,
        /// <summary>
        /// "DD/MM/YYYY"
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        DD_MM_YYYY,
    }

    /// <summary>
    /// 原稿の給紙元
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum DocumentSource
    {
        /// <summary>
        /// Auto
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Auto = 0,

        /// <summary>
        /// Flatbed
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Flatbed = 1,

        /// <summary>
        /// ADF
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ADF = 2,

        /// <summary>
        /// DuplexADF
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        DuplexADF = 3,

        /// <summary>
        /// ADFSingleCarrierSheet
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ADF_Single_Carrier_Sheet = 4,

        /// <summary>
        /// ADFStiching
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        ADF_Stiching = 5
    }

    /// <summary>
    /// A cloneable setting that can be written either under its own section or a given one, but is
    /// read back only with an explicit section.
    /// </summary>
    public interface IFileNameSetting
        : ICloneable
    {
        void Save(string fileName);

        void Save(string fileName, string sectionName);

        void Load(string fileName, string sectionName);
    }

    /// <summary>
    /// Receives properties one at a time through SetFilterProperty; instances come from
    /// IImageFilterSetting.CreateFilter.
    /// </summary>
    public interface IImageFilter
    {
        void SetFilterProperty(string name, object value);
    }

    /// <summary>
    /// A stored, cloneable filter description that CreateFilter turns into a working IImageFilter,
    /// and that carries a Guid TypeId.
    /// </summary>
    public interface IImageFilterSetting
        :ICloneable
    {
        Mivolix.Imaging.Filter.IImageFilter CreateFilter();

        Guid TypeId { get; }

        /// <summary>
        /// This is the same section-based Save and Load pair as IFileNameSetting, without the
        /// single-argument Save.
        /// </summary>
        void Save(string fileName, string sectionName);

        void Load(string fileName, string sectionName);
    }

    /// <summary>
    /// Unlike the other settings, a naming item saves and loads through an IniDocument the caller
    /// has already opened, so several items can write into one document under one section name.
    /// </summary>
    public interface INamingSchemeItem
        : ICloneable
    {
        bool IsDirectory { get; }

        Guid TypeId { get; }

        void Save(IniDocument document, string sectionName);

        void Load(IniDocument document, string sectionName);
    }

    /// <summary>
    /// 画像オプション
    /// </summary>
    public enum ImageOption
    {
        /// <summary>
        /// Not a DataContract enum; members are numbered in order from Off 0 to DropoutBlue 6, so
        /// Off is default(ImageOption).
        /// </summary>
        Off,
        EnhanceRed, 
        EnhanceGreen,
        EnhanceBlue,
        DropoutRed,
        DropoutGreen,
        DropoutBlue
    }

    /// <summary>
    /// 色深度
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ImageType
    {
        /// <summary>
        /// The numbers run opposite to the declaration order (BW 0, Gray 1, Color 2, Auto 3), so
        /// default(ImageType) is BW and sorting by value puts Auto last.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Auto = 3,
        [System.Runtime.Serialization.EnumMember]
        Color = 2,
        [System.Runtime.Serialization.EnumMember]
        Gray = 1,
        [System.Runtime.Serialization.EnumMember]
        BW = 0
    }

    /// <summary>
    /// OCRフォントの種類
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum OcrFontType
    {
        /// <summary>
        /// OCR-A
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        OCRA,
        /// <summary>
        /// OCR-B
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        OCRB
    }

    /// <summary>
    /// OCR対象文字種
    /// </summary>
    [System.Flags]
    [System.Runtime.Serialization.DataContract]
    public enum OcrTargetCharacter
    {
        /// <summary>
        /// Each character class owns one bit. For example, CapitalAlphabet | Numeric = 2 | 4 = 6,
        /// and None (0) means no class is chosen.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        None = 0,
        [System.Runtime.Serialization.EnumMember]
        SmallAlphabet = 1,
        [System.Runtime.Serialization.EnumMember]
        CapitalAlphabet = 2,
        [System.Runtime.Serialization.EnumMember]
        Numeric = 4,
        [System.Runtime.Serialization.EnumMember]
        Symbol = 8
    }

    /// <summary>
    /// 用紙サイズ
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum PaperSize
    {
        /// <summary>
        /// A4
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        A4 = 0,
        /// <summary>
        /// Letter
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Letter = 1,
        /// <summary>
        /// Legal
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Legal = 2,
        /// <summary>
        /// A5
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        A5 = 3,
        /// <summary>
        /// B5
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        B5 = 4,
        /// <summary>
        /// Tabloid
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Tabloid = 5,
        /// <summary>
        /// B4
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        B4 = 6,
        /// <summary>
        /// A3
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        A3 = 7,
        /// <summary>
        /// A6
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        A6 = 8,
        /// <summary>
        /// ユーザ設定
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        UserDefined = 9,
        /// <summary>
        /// 自動検出
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        AutoDetect = 10,
        /// <summary>
        /// 上記以外のデフォルト値。原稿最大サイズ
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        MaxSize = -1
    }

    /// <summary>
    /// Although not marked Flags, ScanAndAction (3) equals ScanOnly | ActionOnly (1 | 2), so (type
    /// &amp; ActionOnly) != 0 holds for both ActionOnly and ScanAndAction. No member has 0, so
    /// default(ProjectType) is an unnamed value.
    /// </summary>
    public enum ProjectType
    {
        ScanOnly = 1,
        ActionOnly = 2,
        ScanAndAction = 3
    }

    /// <summary>
    /// 解像度
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ResolutionIndex
    {
        /// <summary>
        /// Members are numbered 0 to 3 in declaration order, so default(ResolutionIndex) is Low.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Low,
        [System.Runtime.Serialization.EnumMember]
        Middle,
        [System.Runtime.Serialization.EnumMember]
        High,
        [System.Runtime.Serialization.EnumMember]
        Custom
    }

    /// <summary>
    /// ドキュメントファイルの形式
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum SaveFormat
    {
        /// <summary>
        /// JPEG形式
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        JPEG,
        /// <summary>
        /// PDF形式
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        PDF = 2,
        /// <summary>
        /// BMP形式
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        BMP = 1,
        /// <summary>
        /// TIFF形式
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        TIFF = 3,
        /// <summary>
        /// Mutli-Tiff形式
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        MultiTiff,
        /// <summary>
        /// PNG形式
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        PNG
    }

    /// <summary>
    /// スキャン画像の向き
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum ScanOrientation
    {
        /// <summary>
        /// 縦
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Portrait = 0,
        /// <summary>
        /// 横
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Landscape = 1,
        /// <summary>
        /// 0度
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Orientation_0 = 0,
        /// <summary>
        /// 90度
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Orientation_90 = 3,
        /// <summary>
        /// 180度
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Orientation_180 = 2,
        /// <summary>
        /// 270度
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Orientation_270 = 1,
        /// <summary>
        /// 自動
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Auto = 4,
    }

    /// <summary>
    /// Members are numbered in declaration order from Text 0 to the last member at 7; inserting a
    /// member anywhere but the end shifts the numbers of all members after it.
    /// </summary>
    public enum ScanProfileType
    {
        Text,
        Magazine,
        Newspaper,
        Custom,
        MivolixScanProfile,
        Auto,
        Speed,
        MivolixScanCustomData
    }

    /// <summary>
    /// Members run from NoCreate 0 to CreateJobSeparatorNameFolder 2, so NoCreate is the default
    /// value.
    /// </summary>
    public enum SubFolderSetting
    {
        NoCreate,
        CreateDateNameFolder,
        CreateJobSeparatorNameFolder
    }

    /// <summary>
    /// The members are Documents 0, Pictures 1 and Custom 2, and SaveSetting stores the number
    /// under TargetFolderIndex. GetSaveFolder maps Documents and Pictures to system folders and
    /// treats every other value, Custom included, as a request for its TargetFolder path.
    /// </summary>
    public enum TargetFolderIndex
    {
        Documents,
        Pictures,
        Custom
    }

    /// <summary>
    /// 時間のフォーマット
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum TimeFormat
    {
        /// <summary>
        /// None takes 0, so default(TimeFormat) selects no time part, and the three patterns follow
        /// as 1 to 3.
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        None,
        /// <summary>
        /// "HHmmss"
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        HHMMSS,
        /// <summary>
        /// "HH.mm.ss"
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        HHdotMMdotSS,
        /// <summary>
        /// "HH_mm_ss"
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        HH_MM_SS,
    }

    /// <summary>
    /// Not a DataContract enum; members are numbered 0 to 5 in declaration order, from YearOnly to
    /// YYYYMMDDhhmmss_s.
    /// </summary>
    public enum W3cDtfTimeFormat {
        YearOnly,                   // XXXXXXXX
        YYYYMM,                       // YYYYMMXX
        YYYYMMDD,               // YYYYMMDD
        YYYYMMDDhhmm,       // YYYYMMDDhhmmXX
        YYYYMMDDhhmmss,     // YYYYMMDDhhmmssXX
        YYYYMMDDhhmmss_s,
    };

    #endregion  // Common Types
}
