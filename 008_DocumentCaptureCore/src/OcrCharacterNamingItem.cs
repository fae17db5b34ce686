/*
 * Holds a file or folder name part that stands for text read from the page, showing a placeholder
 * until real text is set. It keeps a folder flag and an OcrSetting object, and both are written to
 * and read from an IniDocument section, with the settings in a sub-section of their own. SetText
 * limits how much text the part shows, and Clone produces an item with the same flag, text and a
 * cloned settings object.
 */
using System;

namespace DocumentCapture.Core
{
	/// <summary>
	/// This class indicates a naming item that is filled with text recognized by OCR.
	/// </summary>
	public class OcrCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        private bool isDirectory;
        private OcrSetting ocrSetting;

        /// <summary>
        /// Gets or Sets the OcrCharacterNamingItem's OCR Settings.
        /// </summary>
        public OcrSetting OcrSettings
        {
            get { return ocrSetting; }
            set { ocrSetting = value; }
        }

        /// <summary>
        /// ToString returns this value; it starts as the placeholder "[OCR]", and SetText falls
        /// back to that placeholder on null or empty text.
        /// </summary>
        private string ocrCharacter = "[OCR]";
        private Guid typeId = new Guid("{6116993a-66de-4244-b8c1-4613495f19a4}");

        /// <summary>
        /// Constructor
        /// </summary>
        public OcrCharacterNamingItem()
        {
        	// The parameterless constructor leaves isDirectory false; the settings are created
        	// here so that Save, Load and Clone always have an object to call into.
        	OcrSettings = new OcrSetting();
        }

        /// <summary>
        /// Constructor
        /// <param name="isDirectory">this item indicates folder name or not.</param>
        /// </summary>
        public OcrCharacterNamingItem(bool isDirectory)
        {
            this.isDirectory = isDirectory;
        	OcrSettings = new OcrSetting();
        }

        /// <summary>
        /// return name string of this instance.
        /// </summary>
        /// <returns></returns>
        override public string ToString()
        {
            return ocrCharacter;
        }

        /// <summary>
        /// Gets whether this code uses for directory generation or file name generation.
        /// </summary>
        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        /// <summary>
        /// Gets a type of this instance.
        /// </summary>
        public Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// Save this instance to a document
        /// </summary>
        /// <param name="document">the file document.</param>
        /// <param name="sectionName">writing section name.</param>
        public void Save(IniDocument document, string sectionName)
        {
            // FixedStringCharacterNamingItem.Load reads this TypeId entry back to choose which
            // item type FileNamingScheme.Create builds.
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
        	// The settings get their own section named after this one, so the section "Name.Item0"
        	// puts them under "Name.Item0.OCR".
        	OcrSettings.Save(document, sectionName + ".OCR");
        }
        /// <summary>
        /// Load this instance from a document
        /// </summary>
        /// <param name="document">the file document.</param>
        /// <param name="sectionName">reading section name.</param>
        public void Load(IniDocument document, string sectionName)
        {
            // Load does not restore ocrCharacter, so after loading, ToString returns whatever text
            // this instance already had, which is "[OCR]" for a fresh one.
            isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;
        	OcrSettings.Load(document, sectionName + ".OCR");
        }

        public object Clone()
        {
            OcrCharacterNamingItem item = new OcrCharacterNamingItem();
            item.isDirectory = IsDirectory;
            item.OcrSettings = (OcrSetting)OcrSettings.Clone();
        	item.ocrCharacter = ocrCharacter;
            return item;
        }

        /// <summary>
        /// Null or empty text resets to "[OCR]", text of at most 30 characters is kept whole, and
        /// longer text keeps only its first 30 characters, so 45 characters become 30.
        /// </summary>
        public void SetText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                ocrCharacter = "[OCR]";
            }
            else if (text.Length > 30)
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
