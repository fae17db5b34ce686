/*
 * Holds one scan output configuration (file format, folder choice, naming scheme, job separation
 * and format options) and moves it to and from a settings file through IniDocument sections and
 * keys. The parameterless constructor fills defaults. The file constructors read the same keys
 * that the matching Save overloads write: they use the fixed section "Save" when no section is
 * given and the caller's section otherwise, and pass the same file to each nested setting to read
 * or write its own part. The copy constructor builds a separate copy, and GetSaveFolder and
 * GetFileExtension turn the stored choices into a folder path and a file extension.
 */
using System;

namespace DocumentCapture.Core
{
    /// <summary>
    /// 保存設定
    /// </summary>
    public class SaveSetting
    {
        /// <summary>
        /// Section name used by the constructor and the Save overload that take no section, so a
        /// file written by Save(fileName) is read back by SaveSetting(fileName).
        /// </summary>
        private const string SaveKey = "Save";
        /// <summary>
        /// ファイルフォーマット
        /// </summary>
        public SaveFormat Format { get; set; }

        /// <summary>
        /// 保存先フォルダーの初期値
        /// </summary>
        public TargetFolderIndex TargetFolderIndex { get; set; }

        /// <summary>
        /// 保存先フォルダ
        /// </summary>
        public string TargetFolder { get; set; }

        /// <summary>
        /// ファイル名設定
        /// </summary>
        public FileNamingScheme FileNamingScheme { get; set; }

        /// <summary>
        /// 区切りジョブ設定
        /// </summary>
        public JobSeparationSetting JobSeparationSettings { get; set; }

        /// <summary>
        /// ファイル形式設定
        /// </summary>
        public FileFormatSetting FileFormatSettings { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SaveSetting()
        {
            // Defaults are PDF output into the Documents folder; TargetFolder stays empty because
            // GetSaveFolder reads it only when TargetFolderIndex is neither Documents nor
            // Pictures.
            this.Format = SaveFormat.PDF;
            this.TargetFolderIndex = TargetFolderIndex.Documents;
            this.TargetFolder = string.Empty;
            this.FileNamingScheme = new FileNamingScheme();
            // The default scheme gets three items in this order: a fixed string, a date-time item
            // and a counter item built with 4 and 1.
            this.FileNamingScheme.Add(new FixedStringCharacterNamingItem());
            this.FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            this.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
            this.JobSeparationSettings = new JobSeparationSetting();
            this.FileFormatSettings = new FileFormatSetting();
        }

        /// <summary>
        /// 保存先のフォルダ名を取得する
        /// </summary>
        /// <returns></returns>
        public string GetSaveFolder()
        {
            string folder;
            // Any index other than Documents or Pictures falls through to the stored TargetFolder,
            // which may be empty; this includes Custom and an undefined number cast from a file.
            if (this.TargetFolderIndex == TargetFolderIndex.Documents)
            {
                // SpecialFolder.Personal resolves to the user's Documents folder on Windows.
                folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else if (this.TargetFolderIndex == TargetFolderIndex.Pictures)
            {
                folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            else
            {
                folder = this.TargetFolder;
            }
            return folder;
        }

        /// <summary>
        /// ファイル名から保存設定を復帰する
        /// </summary>
        /// <param name="fileName"></param>
        public SaveSetting(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            // The int is cast without a range check, so an undefined number stays an unnamed enum
            // value. A 0 casts to SaveFormat.JPEG and TargetFolderIndex.Documents, since
            // SaveFormat numbers JPEG 0, BMP 1, PDF 2, TIFF 3, MultiTiff 4 and PNG 5.
            this.Format = (SaveFormat)doc.GetValueAsInt(SaveKey, "FileFormat", 0);
            this.TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(SaveKey, "TargetFolderIndex", 0);
            this.TargetFolder = doc.GetValueAsString(SaveKey, "TargetFolder", string.Empty);
            this.FileNamingScheme = new FileNamingScheme();
            // The naming scheme and job separation are loaded with no section name, so they pick
            // their own section; only FileFormatSetting is given SaveKey.
            this.FileNamingScheme.Load(fileName);
            this.JobSeparationSettings = new JobSeparationSetting();
            this.JobSeparationSettings.Load(fileName);
            this.FileFormatSettings = new FileFormatSetting(fileName, SaveKey);
        }

        #region Constructor

        /// <summary>
        /// ファイル名とセクション名から保存設定を復帰する
        /// </summary>
        /// <param name="fileName"></param>
        public SaveSetting(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            string currentSectionName = sectionName;
            this.Format = (SaveFormat)doc.GetValueAsInt(currentSectionName, "FileFormat", 0);
            this.TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(currentSectionName, "TargetFolderIndex", 0);
            this.TargetFolder = doc.GetValueAsString(currentSectionName, "TargetFolder", string.Empty);
            this.FileNamingScheme = new FileNamingScheme();
            // Here every nested setting is given the caller's section, so all parts read from the
            // same section as the keys above.
            this.FileNamingScheme.Load(fileName, sectionName);
            this.JobSeparationSettings = new JobSeparationSetting();
            this.JobSeparationSettings.Load(fileName, sectionName);
            this.FileFormatSettings = new FileFormatSetting(fileName, sectionName);
        }

        /// <summary>
        /// コピーコンストラクタ。
        /// ディープコピー
        /// </summary>
        /// <param name="setting"></param>
        public SaveSetting(SaveSetting setting)
        {
            // Enum values and the immutable string are copied directly, and each nested setting is
            // rebuilt through its own copy constructor instead of sharing the reference. A null
            // setting throws NullReferenceException on this first read.
            this.Format = setting.Format;
            this.TargetFolderIndex = setting.TargetFolderIndex;
            this.TargetFolder = setting.TargetFolder;
            this.FileNamingScheme = new FileNamingScheme(setting.FileNamingScheme);
            this.JobSeparationSettings = new JobSeparationSetting(setting.JobSeparationSettings);
            this.FileFormatSettings = new FileFormatSetting(setting.FileFormatSettings);
        }
        #endregion
        #region Method

        /// <summary>
        /// ファイル名を指定して保存設定を保存する
        /// </summary>
        /// <param name="fileName"></param>
        public void Save(string fileName)
        {
            IniDocument doc = new IniDocument();
            // The file is loaded first so the keys set here are merged into its existing content
            // before it is written back.
            doc.Load(fileName);
            doc.SetValueAsInt(SaveKey, "FileFormat", (int)this.Format);
            doc.SetValueAsInt(SaveKey, "TargetFolderIndex", (int)this.TargetFolderIndex);
            doc.SetValueAsString(SaveKey, "TargetFolder", this.TargetFolder);

            // The document is written before the nested settings save into the same file, so its
            // copy, loaded earlier, is not written over their keys afterwards.
            doc.Save(fileName);
            this.FileNamingScheme.Save(fileName);
            this.JobSeparationSettings.Save(fileName);
            this.FileFormatSettings.Save(fileName, SaveKey);
        }

        /// <summary>
        /// ファイルとセクション名を個別に指定して保存設定を保存する
        /// </summary>
        /// <param name="file"></param>
        /// <param name="section"></param>
        internal void Save(string file, string section)
        {
            // This follows the same steps as Save(fileName) but uses the caller's section for
            // every part; being internal, only code in this assembly can choose the section.
            IniDocument doc = new IniDocument();
            doc.Load(file);
            doc.SetValueAsInt(section, "FileFormat", (int)this.Format);
            doc.SetValueAsInt(section, "TargetFolderIndex", (int)this.TargetFolderIndex);
            doc.SetValueAsString(section, "TargetFolder", this.TargetFolder);
            doc.Save(file);
            this.FileNamingScheme.Save(file, section);
            this.JobSeparationSettings.Save(file, section);
            this.FileFormatSettings.Save(file, section);
        }
        #endregion

        public static string GetFileExtension(SaveFormat format)
        {
            // For example, SaveFormat.JPEG gives ".jpg". TIFF and MultiTiff share ".tif", and any
            // format without a case falls to the default and yields an empty string.
            switch (format)
            {
                case SaveFormat.BMP:
                    return ".bmp";
                case SaveFormat.JPEG:
                    return ".jpg";
                case SaveFormat.TIFF:
                case SaveFormat.MultiTiff:
                    return ".tif";
                case SaveFormat.PDF:
                    return ".pdf";
                case SaveFormat.PNG:
                    return ".png";
                default:
                    return string.Empty;
            }
        }
    }
}
