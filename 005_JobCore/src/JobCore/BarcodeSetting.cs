/*
 * Holds the barcode reading settings: barcode types, search area, whole-area detection and a
 * confirmation flag. They are stored in an INI-style section named BarcodeSetting, or
 * rootKey.BarcodeSetting when a root key is given. Load and Save work either on an IniDocument
 * with an explicit section or on a file plus root key. Saving to a file loads it first so other
 * sections survive, and Clone copies all four values.
 */
using System;
using Mivolix.Action;
using System.Drawing;

namespace JobCore
{
    public class BarcodeSetting : IFileNameSetting, ICloneable
    {
        private const string KeyName = "BarcodeSetting";

        public BarcodeSetting()
        {
            this.DetectAllArea = true;
            // The default area is x 0.5, y 0.5, width 1 and height 0.5.
            TargetArea = new RectangleF(0.5f, 0.5f, 1f, 0.5f);
            // By default every listed barcode type is searched, combined as flags.
            TargetType = BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC | BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417;
        }

        /// <summary>
        /// 対象とするバーコードの種類を設定、取得します。
        /// </summary>
        public BarcodeType TargetType { get; set; }

        public bool ShowConfirmationDialog { get; set; }

        /// <summary>
        /// バーコード検索領域を設定、取得します。
        /// </summary>
        public RectangleF TargetArea { get; set; }

        public bool DetectAllArea { get; set; }

        /// <summary>
        /// Reads the top-level BarcodeSetting section, without a root key.
        /// </summary>
        public BarcodeSetting(string fileName)
        {
            LoadWithKey(fileName, KeyName);
        }

        private void LoadWithKey(string fileName, string keyName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            Load(document, keyName);
        }

        public void Load(IniDocument document, string sectionName)
        {
            // Any non-zero value reads as true. A missing key gives 1, so whole-area detection is
            // on by default.
            this.DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 1) != 0;
            // A fresh instance supplies the defaults for missing keys, so an absent section yields
            // exactly the values of the parameterless constructor.
            BarcodeSetting defaults = new BarcodeSetting();
            this.TargetType = (BarcodeType)document.GetValueAsInt(sectionName, "TargetType", (int)defaults.TargetType);
            this.ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) != 0;
            this.TargetArea = RectangleF.Empty;

            // Doubles from the file are narrowed to float.
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", defaults.TargetArea.X);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", defaults.TargetArea.Y);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", defaults.TargetArea.Width);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", defaults.TargetArea.Height);
            this.TargetArea = new RectangleF(x, y, width, height);
        }

        public BarcodeSetting(string fileName, string sectionName)
        {
            Load(fileName, sectionName);
        }

        /// <summary>
        /// BarcodeSettingクラスを指定ファイル内の指定したルートキーから取得した値で初期化します。
        /// </summary>
        /// <param name="fileName">BarcodeSettingクラスの生成元となるファイル名を指定します。</param>
        /// <param name="rootKey">ルートキーを指定します。</param>
        public void Load(string fileName, string rootKey)
        {
            // For example, rootKey Job1 reads the section Job1.BarcodeSetting, and a null or empty
            // rootKey reads BarcodeSetting.
            LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + "." + KeyName);
        }

        public void Save(string fileName)
        {
            Save(fileName, String.Empty);
        }

        public void Save(IniDocument document, string sectionName)
        {
            // Booleans are stored as 1 or 0.
            document.SetValueAsInt(sectionName, "DetectAllArea", (this.DetectAllArea ? 1 : 0));
            document.SetValueAsInt(sectionName, "TargetType", (int)this.TargetType);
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
                key = rootKey + "." + key;
            }
            
            Save(document, key);
            document.Save(fileName);
        }

        public object Clone()
        {
            // RectangleF is a value type, so the clone's area is independent of this instance's
            // area.
            return new BarcodeSetting
            {
                 TargetType = this.TargetType
                ,ShowConfirmationDialog = this.ShowConfirmationDialog
                ,TargetArea = this.TargetArea
                ,DetectAllArea = this.DetectAllArea
            };
        }

    }
}
