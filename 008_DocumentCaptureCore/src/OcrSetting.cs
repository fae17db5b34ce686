/*
 * Holds text-recognition options (character classes, font, confirmation dialog, search area and
 * whole-area flag) and moves them to and from an IniDocument section. It works like the barcode
 * setting: the file overloads load a fresh document and use section "OCRSetting" or
 * "<root>.OCRSetting", and Save writes the whole file back while keeping other sections. The copy
 * constructor supports Clone, and because every field is a value type, the copy shares nothing
 * with the source.
 */
using System;

namespace DocumentCapture.Core
{
    public class OcrSetting :  IFileNameSetting, ICloneable
    {
        private const string KeyName = "OCRSetting";
        private DcRectangleF targetArea;
        private bool detectAllArea;
        private OcrTargetCharacter targetCharacter;
        private OcrFontType fontType;
        private bool showConfirmationDialog;

        /// <summary>
        /// These defaults apply only to settings made in code, and whole-area detection starts off
        /// here.
        /// </summary>
        public OcrSetting()
        {
            DetectAllArea = false;
            TargetArea = new DcRectangleF(0.5, 0.5, 1.0, 0.5);
            FontType = OcrFontType.OCRB;
            TargetCharacter =
                OcrTargetCharacter.SmallAlphabet |
                OcrTargetCharacter.CapitalAlphabet |
                OcrTargetCharacter.Numeric |
                OcrTargetCharacter.Symbol;
        }

        public DcRectangleF TargetArea
        {
            get { return targetArea; }
            set { targetArea = value; }
        }

        public bool DetectAllArea
        {
            get { return detectAllArea; }
            set { detectAllArea = value; }
        }

        public OcrTargetCharacter TargetCharacter
        {
            get { return targetCharacter; }
            set { targetCharacter = value; }
        }

        public OcrFontType FontType
        {
            get { return fontType; }
            set { fontType = value; }
        }

        public bool ShowConfirmationDialog
        {
            get { return showConfirmationDialog; }
            set { showConfirmationDialog = value; }
        }

        /// <summary>
        /// Skips the defaults above, so a missing file or section leaves every option at zero or
        /// false, which are Load's fallbacks.
        /// </summary>
        public OcrSetting(string fileName)
        {
            LoadWithKey(fileName, KeyName);
        }

        /// <summary>
        /// For example, rootKey "Job1" reads section "Job1.OCRSetting", and an empty rootKey reads
        /// plain "OCRSetting", as Save writes it.
        /// </summary>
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

        /// <summary>
        /// Any nonzero flag means true. TargetCharacter and FontType are cast from stored integers
        /// without a range check, so an unknown number becomes an enum value with no name. The area
        /// values are narrowed through float on the way in.
        /// </summary>
        public void Load(IniDocument document, string sectionName)
        {
            DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 0) == 0 ? false : true;
            TargetCharacter = (OcrTargetCharacter)document.GetValueAsInt(sectionName, "TargetCharacter", 0);
            FontType = (OcrFontType)document.GetValueAsInt(sectionName, "FontType", 0);
            ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) == 0 ? false : true;
            TargetArea = DcRectangleF.Empty;

            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", 0);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", 0);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", 0);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", 0);
            TargetArea = new DcRectangleF(x, y, width, height);
        }

        public OcrSetting(string fileName, string rootKey)
        {
            Load(fileName, rootKey);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="ocrSetting">Setting to copy</param>
        public OcrSetting(OcrSetting ocrSetting)
        {
            // Every field is a value type, so plain assignment gives a fully separate copy.
            TargetArea = ocrSetting.TargetArea;
            TargetCharacter = ocrSetting.TargetCharacter;
            FontType = ocrSetting.FontType;
            ShowConfirmationDialog = ocrSetting.ShowConfirmationDialog;
            DetectAllArea = ocrSetting.DetectAllArea;
        }

        public void Save(string fileName)
        {
            Save(fileName, string.Empty);
        }

        /// <summary>
        /// Writes the keys, the 1/0 flags and the integer forms that Load reads.
        /// </summary>
        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsInt(sectionName, "DetectAllArea", DetectAllArea ? 1 : 0);
            document.SetValueAsInt(sectionName, "TargetCharacter", (int)TargetCharacter);
            document.SetValueAsInt(sectionName, "FontType", (int)FontType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);
            document.SetValueAsDouble(sectionName, "TargetArea.X", TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", TargetArea.Height);
        }
        /// <summary>
        /// Loads the file first so that other sections survive. An empty rootKey writes plain
        /// "OCRSetting".
        /// </summary>
        public void Save(string fileName, string rootKey)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);
            string saveKey = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                saveKey = rootKey + "." + KeyName;
            }
            Save(document, saveKey);
            document.Save(fileName);
        }

        public object Clone()
        {
            OcrSetting ocrSetting = new OcrSetting(this);
            return ocrSetting;
        }
    }
}
