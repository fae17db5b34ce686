/*
 * Holds the OCR settings: search area, whole-area detection, target character classes, font type
 * and a confirmation flag. They are stored in an INI-style section named OCRSetting, or
 * rootKey.OCRSetting when a root key is given. Load and Save work either on an IniDocument with an
 * explicit section or on a file plus root key, and saving to a file loads it first so other
 * sections survive. Clone goes through the copy constructor, so every property must be copied
 * there.
 */
using System;
using Mivolix.Action;
using System.Drawing;

namespace JobCore
{
    public class OcrSetting : IFileNameSetting, ICloneable
    {
        private const string KeyName = "OCRSetting";

        public OcrSetting()
        {
            // Unlike BarcodeSetting, whole-area detection is off by default.
            this.DetectAllArea = false;
            TargetArea = new RectangleF(.5f, .5f, 1f, .5f);
            FontType = OcrFontType.OCRB;
            // By default four character classes are combined as flags.
            TargetCharacter = OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol;
        }

        /// <summary>
        /// OCR検索領域を設定、取得します。
        /// </summary>
        public RectangleF TargetArea { get; set; }

        public bool DetectAllArea { get; set; }

        public OcrTargetCharacter TargetCharacter { get; set; }

        public OcrFontType FontType { get; set; }

        public bool ShowConfirmationDialog { get; set; }

        /// <summary>
        /// Reads the top-level OCRSetting section, without a root key.
        /// </summary>
        public OcrSetting(string fileName)
        {
            LoadWithKey(fileName, KeyName);
        }

        /// <summary>
        /// OcrSettingクラスを指定ファイル内の指定したルートキーから取得した値で初期化します。
        /// </summary>
        /// <param name="fileName">OcrSettingクラスの生成元となるファイル名を指定します。</param>
        /// <param name="rootKey">ルートキーを指定します。</param>
        public void Load(string fileName, string rootKey)
        {
            LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + "." + KeyName);
        }

        private void LoadWithKey(string fileName, string saveKey)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);
            Load(document, saveKey);
        }

        public void Load(IniDocument document, string sectionName)
        {
            // Missing keys read as 0, not as the constructor defaults. An absent section therefore
            // gives DetectAllArea false, TargetCharacter 0, FontType 0 and an all-zero area.
            this.DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) != 0;
            this.TargetCharacter = (OcrTargetCharacter)document.GetValueAsInt(sectionName, "TargetCharacter", 0);
            this.FontType = (OcrFontType)document.GetValueAsInt(sectionName, "FontType", 0);
            this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;
            this.TargetArea = RectangleF.Empty;

            // Doubles from the file are narrowed to float.
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);
            this.TargetArea = new RectangleF(x, y, width, height);
        }

        public OcrSetting(string fileName, string rootKey)
        {
            Load(fileName, rootKey);
        }

        /// <summary>
        /// Copies all five values. RectangleF is a value type, so the area is not shared with the
        /// source.
        /// </summary>
        public OcrSetting(OcrSetting ocrSetting)
        {
            this.TargetArea = ocrSetting.TargetArea;
            this.TargetCharacter = ocrSetting.TargetCharacter;
            this.FontType = ocrSetting.FontType;
            this.ShowConfirmationDialog = ocrSetting.ShowConfirmationDialog;
            this.DetectAllArea = ocrSetting.DetectAllArea;
        }

        public void Save(string fileName)
        {
            Save(fileName, String.Empty);
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsInt(sectionName, "DetectAllArea", (this.DetectAllArea ? 1 : 0));
            document.SetValueAsInt(sectionName, "TargetCharacter", (int)this.TargetCharacter);
            document.SetValueAsInt(sectionName, "FontType", (int)this.FontType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", (this.ShowConfirmationDialog ? 1 : 0));
            document.SetValueAsDouble(sectionName, "TargetArea.X", this.TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", this.TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", this.TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", this.TargetArea.Height);
        }

        /// <summary>
        /// 指定ファイルにこのインスタンスの設定を指定したルートキーで保存します。
        /// </summary>
        public void Save(string fileName, string rootKey)
        {
            IniDocument document = new IniDocument();
            // The file is loaded first so its other sections are written back unchanged.
            document.Load(fileName);
            string key = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                // For example, rootKey Job1 writes the section Job1.OCRSetting.
                key = rootKey + "." + KeyName;
            }
            Save(document, key);
            document.Save(fileName);
        }

        public object Clone()
        {
            // The clone is built through the copy constructor, so a property missing there is
            // missing from clones too.
            OcrSetting os = new OcrSetting(this);
            return os;
        }
    }
}
