/*
 * Naming item that stands for barcode text read from a scanned page: it shows a placeholder until
 * SetText supplies the text, and it carries barcode settings that are saved with it.
 */
using System;

namespace JobCore
{
    public class BarcodeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// Not persisted: after Load or Create the item shows the placeholder until SetText is
        /// called again.
        /// </summary>
        private string barcodeCharacter = "[Barcode]";
        private bool isDirectory = false;
        private Guid typeId = new Guid("DA96A910-7429-4AF0-ABAA-60C76A7B99E0");
        public BarcodeSetting BarcodeSettings { get; set; }

        public BarcodeCharacterNamingItem()
        {
            BarcodeSettings = new BarcodeSetting();
        }

        public BarcodeCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            BarcodeSettings = new BarcodeSetting();
        }

        public override string ToString()
        {
            return barcodeCharacter;
        }

        #region INamingSchemeItem メンバ

        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        public Guid TypeId
        {
            get { return typeId; }
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);

            // Settings go in their own section named after the item's section, for example
            // FileName.Item2.Barcode.
            BarcodeSettings.Save(document, sectionName + ".Barcode");
        }


        public void Load(IniDocument document, string sectionName)
        {
            // Any nonzero IsFolder value, not just 1, marks a folder item.
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;

            BarcodeSettings.Load(document, sectionName + ".Barcode");

        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Copies the current text and clones the settings, so the copy does not share one
        /// BarcodeSetting object.
        /// </summary>
        public object Clone()
        {
            return new BarcodeCharacterNamingItem()
            {
                isDirectory = IsDirectory,
                BarcodeSettings = (BarcodeSetting)BarcodeSettings.Clone(),
                barcodeCharacter = this.barcodeCharacter
            };
        }

        #endregion

        public void SetText(string text)
        {
            // Null or empty text restores the placeholder; text longer than 30 characters is cut,
            // so 45 characters keep only the first 30.
            if (string.IsNullOrEmpty(text))
            {
                barcodeCharacter = "[Barcode]";
            }
            else
            {
                if (text.Length > 30)
                {
                    barcodeCharacter = text.Substring(0, 30);
                }
                else
                {
                    barcodeCharacter = text;
                }
            }
        }
    }
}
