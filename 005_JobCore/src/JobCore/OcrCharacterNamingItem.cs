/*
 * Naming item for text recognized by OCR on a scanned page, shown as a placeholder until SetText
 * provides the result; its OCR settings travel with it through save, load and clone.
 */
using System;

namespace JobCore
{
    public class OcrCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// Not saved or loaded, so a reloaded item starts from this placeholder.
        /// </summary>
        private string ocrCharacter = "[OCR]";
        private bool isDirectory = false;
        private Guid typeId = new Guid("6116993A-66DE-4244-B8C1-4613495F19A4");
        public OcrSetting OcrSettings { get; set; }

        public OcrCharacterNamingItem()
        {
            OcrSettings = new OcrSetting();
        }

        public OcrCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
            OcrSettings = new OcrSetting();
        }

        public override string ToString()
        {
            return ocrCharacter;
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

            // Settings are written under a child section, for example FileName.Item0.OCR, which
            // Load reads back.
            OcrSettings.Save(document, sectionName+".OCR");
        }


        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;

            OcrSettings.Load(document, sectionName + ".OCR");

        }

        #endregion

        #region ICloneable メンバ

        public object Clone()
        {
            // The clone gets its own OcrSetting copy along with the current text.
            return new OcrCharacterNamingItem()
            {
                isDirectory = IsDirectory,
                OcrSettings = (OcrSetting)OcrSettings.Clone(),
                ocrCharacter = this.ocrCharacter
            };
        }

        #endregion

        public void SetText(string text)
        {
            // Empty input resets the placeholder; text longer than 30 characters keeps only the
            // first 30, so 31 characters become 30.
            if (string.IsNullOrEmpty(text))
            {
                ocrCharacter = "[OCR]";
            }
            else
            {
                if (text.Length > 30)
                {
                    ocrCharacter = text.Substring(0, 30);
                }
                else
                {
                    ocrCharacter = text;
                }
            }
        }
    }
}
