/*
 * Naming item whose text comes from SetText and shows the placeholder "[Barcode]" until then. It
 * saves its folder flag and its own barcode options to an IniDocument, putting the options in a
 * subsection named after the item section plus ".Barcode".
 */
using System;

namespace DocumentCapture.Core
{
    public class BarcodeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        private bool isDirectory;
        private BarcodeSetting barcodeSettings;
        public BarcodeSetting BarcodeSettings
        {
            get { return barcodeSettings; }
            set { barcodeSettings = value; }
        }
        private string barcodeCharacter = "[Barcode]";
        /// <summary>
        /// Identifies this item type in saved schemes. FileNamingScheme matches it to recreate the
        /// item, so a changed value leaves saved entries unmatched.
        /// </summary>
        private Guid typeId = new Guid("DA96A910-7429-4AF0-ABAA-60C76A7B99E0");

        public BarcodeCharacterNamingItem()
        {
            BarcodeSettings = new BarcodeSetting();
        }

        public BarcodeCharacterNamingItem(bool isDirectory)
            : this()
        {
            this.isDirectory = isDirectory;
        }
        public override string ToString()
        {
            return barcodeCharacter;
        }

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
            BarcodeSettings.Save(document, sectionName + ".Barcode");
        }

        /// <summary>
        /// Reads only the folder flag and the barcode options. The text is never saved, so a loaded
        /// item shows "[Barcode]".
        /// </summary>
        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;
            BarcodeSettings.Load(document, sectionName + ".Barcode");
        }

        #region ICloneable メンバ

        /// <summary>
        /// The barcode options are cloned as well, and the current text carries over.
        /// </summary>
        public object Clone()
        {
            BarcodeCharacterNamingItem item = new BarcodeCharacterNamingItem();
            item.isDirectory = this.IsDirectory;
            item.BarcodeSettings = (BarcodeSetting)this.BarcodeSettings.Clone();
            item.barcodeCharacter = this.barcodeCharacter;
            return item;

        }

        #endregion

        /// <summary>
        /// Null or empty text resets the placeholder, and longer text is cut to its first 30
        /// characters; a 40-character code keeps characters 1 to 30.
        /// </summary>
        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                barcodeCharacter = "[Barcode]";
            }
            else if (text.Length > 30)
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
