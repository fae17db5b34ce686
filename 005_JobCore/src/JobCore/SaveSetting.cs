/*
 * Describes how scanned documents are saved: output format, target folder choice, file naming
 * scheme, job separation and per-format options. These are read from and written to an INI-style
 * file, either under the fixed section Save or under a section the caller gives. Each part object
 * loads and saves its own share of the same file. GetSaveFolder turns the folder choice into a
 * path, and GetFileExtension maps a format to its file extension.
 */
using System;
using Mivolix.Action;

namespace JobCore
{
    /// <summary>
    /// 保存時の設定を表わすクラスです。
    /// </summary>
    public class SaveSetting
    {
        private const string SaveKey = "Save";

        #region Public Properties
        /// <summary>
        /// 保存時のファイル形式を設定、取得します。
        /// </summary>
        public SaveFormat Format { get; set; }
        
        /// <summary>
        /// 保存先フォルダのショートカットを設定、取得します。
        /// </summary>
        public TargetFolderIndex TargetFolderIndex { get; set; }
        
        /// <summary>
        /// 保存先フォルダを設定、取得します。
        /// </summary>
        public string TargetFolder { get; set; }
        
        /// <summary>
        /// ファイル名付けルールを設定、取得します。
        /// </summary>
        public FileNamingScheme FileNamingScheme { get; set; }

        /// <summary>
        /// 文書分離設定を設定、取得します。
        /// </summary>
        public JobSeparationSetting JobSeparationSettings { get; set; }

        /// <summary>
        /// ファイルフォーマットごとの設定値を設定、取得します。
        /// </summary>
        public FileFormatSetting FileFormatSettings { get; set; }

        #endregion

        #region Public Methods
        /// <summary>
        /// SaveSettingクラスをデフォルト値で初期化します。
        /// </summary>
        public SaveSetting()
        {
            this.Format = SaveFormat.PDF;
            this.TargetFolderIndex = TargetFolderIndex.Documents;
            this.TargetFolder = String.Empty;
            this.FileNamingScheme = new FileNamingScheme();
            // The default file name is built from three parts in this order: fixed text, date and
            // time, then a counter.
            this.FileNamingScheme.Add(new FixedStringCharacterNamingItem());
            this.FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            this.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
            this.JobSeparationSettings = new JobSeparationSetting();
            this.FileFormatSettings = new FileFormatSetting();
        }

        /// <summary>
        /// 保存ファイル名におけるフォルダパスを取得します。
        /// </summary>
        public string GetSaveFolder()
        {
            string folderName;

            // Documents maps to the user's Personal folder and Pictures to My Pictures. Any other
            // index returns TargetFolder as stored, which is empty by default.
            if (TargetFolderIndex == TargetFolderIndex.Documents)
            {
            	folderName = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else if (TargetFolderIndex == TargetFolderIndex.Pictures)
            {
            	folderName = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures); 
            }
            else
            {
                folderName = TargetFolder;
            }

            return folderName;
        }

        /// <summary>
        /// SaveSettingクラスを指定ファイル内の値で初期化します。
        /// </summary>
        /// <param name="fileName">SaveSettingクラスの生成元となるファイル名を指定します。</param>
        public SaveSetting(string fileName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);

            // Missing values read as 0 and are cast to the enum, so they take the member whose
            // value is 0.
            this.Format = (SaveFormat)iniDocument.GetValueAsInt(SaveKey, "FileFormat", 0);
            this.TargetFolderIndex = (TargetFolderIndex)iniDocument.GetValueAsInt(SaveKey, "TargetFolderIndex", 0);
            this.TargetFolder = iniDocument.GetValueAsString(SaveKey, "TargetFolder", String.Empty);

            this.FileNamingScheme = new FileNamingScheme();
            // Here FileNamingScheme and JobSeparationSettings load with their own section choice,
            // while per-format options are read from sections under Save.FileFormatSettings.
            this.FileNamingScheme.Load(fileName);

            this.JobSeparationSettings = new JobSeparationSetting();
            this.JobSeparationSettings.Load(fileName);

            this.FileFormatSettings = new FileFormatSetting(fileName, SaveKey);
        }

        /// <summary>
        /// SaveSettingクラスを指定ファイル内の値で初期化します。
        /// </summary>
        /// <param name="fileName">SaveSettingクラスの生成元となるファイル名を指定します。</param>
        /// <param name="sectionName">保存・取得先のセクション名</param>
        public SaveSetting(string fileName, string sectionName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);

            // Every part reads under the given section. For example, Job1 gives Job1 for the main
            // keys and Job1.FileFormatSettings.PDF for the PDF options.
            string key = sectionName;
            this.Format = (SaveFormat)iniDocument.GetValueAsInt(key, "FileFormat", 0);
            this.TargetFolderIndex = (TargetFolderIndex)iniDocument.GetValueAsInt(key, "TargetFolderIndex", 0);
            this.TargetFolder = iniDocument.GetValueAsString(key, "TargetFolder", String.Empty);
            
            this.FileNamingScheme = new FileNamingScheme();
            this.FileNamingScheme.Load(fileName, sectionName);
            
            this.JobSeparationSettings = new JobSeparationSetting();
            this.JobSeparationSettings.Load(fileName, sectionName);

            this.FileFormatSettings = new FileFormatSetting(fileName, sectionName);
        }

        /// <summary>
        /// SaveSettingクラスのコピーコンストラクタです。
        /// </summary>
        /// <param name="setting">生成元のSaveSetting</param>
        public SaveSetting(SaveSetting setting)
        {
            this.Format = setting.Format;
            this.TargetFolderIndex = setting.TargetFolderIndex;
            this.TargetFolder = setting.TargetFolder;
            // Each part is rebuilt through its copy constructor rather than assigned, so the copy
            // gets objects of its own.
            this.FileNamingScheme = new FileNamingScheme(setting.FileNamingScheme);
            this.JobSeparationSettings = new JobSeparationSetting(setting.JobSeparationSettings);
            this.FileFormatSettings = new FileFormatSetting(setting.FileFormatSettings);
        }

        /// <summary>
        /// SaveSettingクラスの内容を指定されたファイルに保存します。
        /// </summary>
        /// <param name="fileName">保存先のファイルを指定します。ファイルが存在しない場合は新規に作成されます。</param>
        public void Save(string fileName)
        {
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(fileName);

            iniDocument.SetValueAsInt(SaveKey, "FileFormat", (int)this.Format);
            iniDocument.SetValueAsInt(SaveKey, "TargetFolderIndex", (int)this.TargetFolderIndex);
            iniDocument.SetValueAsString(SaveKey, "TargetFolder", this.TargetFolder);
            // This document is saved before the parts are saved, since each part then loads and
            // saves the same file itself.
            iniDocument.Save(fileName);

            this.FileNamingScheme.Save(fileName);
            this.JobSeparationSettings.Save(fileName);

            // Per-format options go under Save.FileFormatSettings.Format, one section per format.
            this.FileFormatSettings.Save(fileName, SaveKey);
        }

        /// <summary>
        /// SaveSettingクラスの内容を指定されたセクションに保存します。。
        /// </summary>
        /// <param name="file">保存先のファイル。ファイルが存在しない場合は新規に作成されます。</param>
        /// <param name="section">保存先のセクション名</param>
        internal void Save(string file, string section)
        {
            // Same steps as Save(string), but every part writes under the given section instead of
            // Save.
            IniDocument iniDocument = new IniDocument();
            iniDocument.Load(file);

            iniDocument.SetValueAsInt(section, "FileFormat", (int)this.Format);
            iniDocument.SetValueAsInt(section, "TargetFolderIndex", (int)this.TargetFolderIndex);
            iniDocument.SetValueAsString(section, "TargetFolder", this.TargetFolder);
            iniDocument.Save(file);

            this.FileNamingScheme.Save(file, section);
            this.JobSeparationSettings.Save(file, section);

            this.FileFormatSettings.Save(file, section);


        }
                
        public static string GetFileExtension(SaveFormat format)
        {
            // TIFF and MultiTiff share the .tif extension, and a format not listed here returns an
            // empty string.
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
                    return String.Empty;
            }
        }
        #endregion
    }
}
