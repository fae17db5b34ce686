/*
 * Holds barcode-reading options (code types, confirmation dialog, search area and whole-area flag)
 * and moves them to and from an IniDocument section. The file overloads load a fresh IniDocument
 * and use section "BarcodeSetting" or "<root>.BarcodeSetting". When saving, they write the whole
 * file back, so other sections in it are kept. The document overloads accept any section name,
 * which lets naming items store these options under their own sections.
 */
using System;

namespace DocumentCapture.Core
{
    public class BarcodeSetting :  IFileNameSetting, ICloneable
    {
        private const string KeyName = "BarcodeSetting";

        private BarcodeType targetType;
        private bool showConfirmationDialog;
        private DcRectangleF targetArea;
        private bool detectAllArea;

        /// <summary>
        /// These defaults apply to settings made in code, and a load falls back on them for the
        /// keys that the section lacks.
        /// </summary>
        public BarcodeSetting()
        {
            DetectAllArea = true;
            TargetArea = new DcRectangleF(0.5, 0.5, 1.0, 0.5);
            TargetType =
                BarcodeType.CODABAR |
                BarcodeType.CODE128 |
                BarcodeType.CODE39 |
                BarcodeType.UPC |
                BarcodeType.ITF |
                BarcodeType.QR |
                BarcodeType.PDF417;
        }
        public BarcodeType TargetType
        {
            get { return targetType; }
            set { targetType = value; }
        }
        public bool ShowConfirmationDialog
        {
            get { return showConfirmationDialog; }
            set { showConfirmationDialog = value; }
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

        /// <summary>
        /// A missing file or section leaves the defaults above and ShowConfirmationDialog false,
        /// because those are Load's fallbacks.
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

        /// <summary>
        /// Any nonzero flag counts as true. The area values pass through float, so a stored 0.1
        /// comes back as the nearest float widened to double, not exactly 0.1.
        /// </summary>
        public void Load(IniDocument document, string sectionName)
        {
            DetectAllArea = document.GetValueAsInt(sectionName, "DetectAllArea", 1) == 0 ? false : true;
            BarcodeSetting defaults = new BarcodeSetting();
            TargetType = (BarcodeType)document.GetValueAsInt(sectionName, "TargetType", (int)defaults.TargetType);
            ShowConfirmationDialog = document.GetValueAsInt(sectionName, "ShowConfirmationDialog", 0) == 0 ? false : true;
            TargetArea = DcRectangleF.Empty;
            float x = (float)document.GetValueAsDouble(sectionName, "TargetArea.X", defaults.TargetArea.X);
            float y = (float)document.GetValueAsDouble(sectionName, "TargetArea.Y", defaults.TargetArea.Y);
            float width = (float)document.GetValueAsDouble(sectionName, "TargetArea.Width", defaults.TargetArea.Width);
            float height = (float)document.GetValueAsDouble(sectionName, "TargetArea.Height", defaults.TargetArea.Height);
            TargetArea = new DcRectangleF(x, y, width, height);
        }

        public BarcodeSetting(string fileName, string sectionName)
        {
            Load(fileName, sectionName);
        }

        /// <summary>
        /// Used by the two-argument constructor; for example, rootKey "Job1" reads section
        /// "Job1.BarcodeSetting", and an empty rootKey reads plain "BarcodeSetting", as Save
        /// writes it.
        /// </summary>
        public void Load(string fileName, string rootKey)
        {
            LoadWithKey(fileName, string.IsNullOrEmpty(rootKey) ? KeyName : rootKey + "." + KeyName);
        }
        public void Save(string fileName)
        {
            Save(fileName, string.Empty);
        }

        /// <summary>
        /// Flags are written as 1 or 0 and TargetType as its integer value, the forms that Load
        /// reads back.
        /// </summary>
        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsInt(sectionName, "DetectAllArea", DetectAllArea ? 1 : 0);
            document.SetValueAsInt(sectionName, "TargetType", (int)TargetType);
            document.SetValueAsInt(sectionName, "ShowConfirmationDialog", ShowConfirmationDialog ? 1 : 0);
            document.SetValueAsDouble(sectionName, "TargetArea.X", TargetArea.X);
            document.SetValueAsDouble(sectionName, "TargetArea.Y", TargetArea.Y);
            document.SetValueAsDouble(sectionName, "TargetArea.Width", TargetArea.Width);
            document.SetValueAsDouble(sectionName, "TargetArea.Height", TargetArea.Height);
        }

        /// <summary>
        /// Loads the existing file first so that only this section's keys change and every other
        /// section and key survives the rewrite.
        /// </summary>
        public void Save(string fileName, string rootKey)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);
            string saveKey = KeyName;
            if (!string.IsNullOrEmpty(rootKey))
            {
                saveKey = rootKey + "." + saveKey;
            }
            Save(document, saveKey);
            document.Save(fileName);
        }

        /// <summary>
        /// Copies member by member; DcRectangleF is a struct, so the copy gets its own area.
        /// </summary>
        public object Clone()
        {
            BarcodeSetting barcodeSetting = new BarcodeSetting();
            barcodeSetting.TargetType = TargetType;
            barcodeSetting.ShowConfirmationDialog = ShowConfirmationDialog;
            barcodeSetting.TargetArea = TargetArea;
            barcodeSetting.DetectAllArea = DetectAllArea;
            return barcodeSetting;
        }
    }
}
