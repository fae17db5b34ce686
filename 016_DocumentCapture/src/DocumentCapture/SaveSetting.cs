/*
 * Bundles the save options: output format, folder choice, file naming scheme, job separation and
 * options for each format. A SaveSetting can be built with defaults, copied from another one, or
 * loaded from an INI file, either from the fixed "Save" section or from a section the caller
 * names, and the two Save overloads write the same two layouts. The naming scheme, job separation
 * and format options each load and save the same file on their own, so the top-level values are
 * written and the file is saved before those parts run.
 */
using System;
using System.Xml.Serialization;

namespace DocumentCapture
{
    public class SaveSetting
    {
        #region Private Consts

        /// <summary>
        /// Section used by the single-argument load and save; format options then go under
        /// "Save.FileFormatSettings.&lt;format&gt;".
        /// </summary>
        private const string SaveKey = "Save";

        #endregion

        ///////////////////////////////////////////////////////////////////////////////

        #region Public Properties

        public SaveFormat Format { get; set; }

        public TargetFolderIndex TargetFolderIndex { get; set; }

        public string TargetFolder { get; set; }

        public FileNamingScheme FileNamingScheme { get; set; }

        public JobSeparationSetting JobSeparationSettings { get; set; }

        public FileFormatSetting FileFormatSettings { get; set; }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////

        #region Constructors

        public SaveSetting()
        {
            // Defaults are PDF saved to Documents, with a naming scheme of a fixed string, a
            // date-time item and a counter item.
            this.Format = SaveFormat.PDF;
            this.TargetFolderIndex = TargetFolderIndex.Documents;
            this.TargetFolder = String.Empty;
            this.FileNamingScheme = new FileNamingScheme();
            this.FileNamingScheme.Add(new FixedStringCharacterNamingItem());
            this.FileNamingScheme.Add(new DateTimeCharacterNamingItem());
            this.FileNamingScheme.Add(new CounterCharacterNamingItem(4, 1));
            this.JobSeparationSettings = new JobSeparationSetting();
            this.FileFormatSettings = new FileFormatSetting();
        }

        #endregion

        ///////////////////////////////////////////////////////////////////////////////

        #region Public Methods

        public string GetSaveFolder()
        {
            // Documents and Pictures map to the user's special folders; any other index, including
            // an out-of-range number read from the file, falls through to TargetFolder, which may
            // be empty.
            string folder;
            if (this.TargetFolderIndex == TargetFolderIndex.Documents)
            {
                folder =
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            }
            else if (this.TargetFolderIndex == TargetFolderIndex.Pictures)
            {
                folder =
                    Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            }
            else
            {
                folder = this.TargetFolder;
            }
            return folder;
        }

        /// <summary>
        /// Missing keys read as zero and are cast to the enums without a range check.
        /// </summary>
        public SaveSetting(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            this.Format = (SaveFormat)doc.GetValueAsInt(SaveKey, "FileFormat", 0);
            this.TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(SaveKey,
                "TargetFolderIndex", 0);
            this.TargetFolder = doc.GetValueAsString(SaveKey, "TargetFolder",
                String.Empty);
            this.FileNamingScheme = new FileNamingScheme();
            // Each part reopens the file by name instead of sharing doc.
            this.FileNamingScheme.Load(fileName);
            this.JobSeparationSettings = new JobSeparationSetting();
            this.JobSeparationSettings.Load(fileName);

            this.FileFormatSettings = new FileFormatSetting(fileName, SaveKey);
        }

        /// <summary>
        /// Works like the file-name constructor, except that every part, format options included,
        /// reads under sectionName.
        /// </summary>
        public SaveSetting(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            string sectionKey = sectionName;
            this.Format = (SaveFormat) doc.GetValueAsInt(sectionKey, "FileFormat", 0);
            this.TargetFolderIndex = (TargetFolderIndex)doc.GetValueAsInt(sectionKey,
                "TargetFolderIndex", 0);
            this.TargetFolder = doc.GetValueAsString(sectionKey, "TargetFolder",
                String.Empty);
            this.FileNamingScheme = new FileNamingScheme();
            this.FileNamingScheme.Load(fileName, sectionName);
            this.JobSeparationSettings = new JobSeparationSetting();
            this.JobSeparationSettings.Load(fileName, sectionName);

            this.FileFormatSettings = new FileFormatSetting(fileName, sectionName);
        }

        /// <summary>
        /// Each sub-setting is passed to its own copy constructor instead of being shared by
        /// reference.
        /// </summary>
        public SaveSetting(SaveSetting setting)
        {
            this.Format = setting.Format;
            this.TargetFolderIndex = setting.TargetFolderIndex;
            this.TargetFolder = setting.TargetFolder;
            this.FileNamingScheme = new FileNamingScheme(setting.FileNamingScheme);
            this.JobSeparationSettings = new
                JobSeparationSetting(setting.JobSeparationSettings);
            this.FileFormatSettings = new FileFormatSetting(setting.FileFormatSettings);
        }

        public void Save(string fileName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            doc.SetValueAsInt(SaveKey, "FileFormat", (int)this.Format);
            doc.SetValueAsInt(SaveKey, "TargetFolderIndex", (int)this.TargetFolderIndex);
            doc.SetValueAsString(SaveKey, "TargetFolder", this.TargetFolder);
            // Saved before the sub-settings run, because each of them loads and saves the file
            // itself; saving this doc afterwards would write back a copy loaded before their
            // changes.
            doc.Save(fileName);

            this.FileNamingScheme.Save(fileName);
            this.JobSeparationSettings.Save(fileName);

            this.FileFormatSettings.Save(fileName, SaveKey);
        }

        /// <summary>
        /// Section-based counterpart of Save that matches the two-argument constructor; it is
        /// internal, while the single-argument form is public.
        /// </summary>
        internal void Save(string file, string section)
        {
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

        /// <summary>
        /// TIFF and MultiTiff share ".tif", and a format that is not listed returns an empty
        /// string, so a caller that appends the result gets no extension.
        /// </summary>
        public static string GetFileExtension(SaveFormat format)
        {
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
                default:
                    return String.Empty;
            }
        }

        #endregion
    }
}
