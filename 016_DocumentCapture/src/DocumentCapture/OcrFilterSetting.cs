/*
 * Holds the OCR separation settings and turns them into an OCR image filter loaded at run time
 * from OCRFilter.dll next to the executing assembly. CreateFilter translates the font choice into
 * a numeric mode and the OcrTargetCharacter flag set into one boolean property per character class
 * plus an all-characters flag. Save and Load keep the settings in an INI section tagged with this
 * type's Guid, and Clone copies them through OcrSetting's copy constructor for the factory
 * prototype.
 */
using System;
using System.Linq;
using Mivolix.Imaging.Filter;
using System.IO;
using System.Reflection;

namespace DocumentCapture
{
    /// <summary>
    /// Implementation of IImageFilterSetting interface for OCR
    /// </summary>
    public class OcrFilterSetting : IImageFilterSetting,ICloneable
    {
        /// <summary>
        /// Holds the last filter created; each CreateFilter call builds and configures a new one.
        /// </summary>
        private IImageFilter filter;

        private OcrSetting ocrSetting;

        /// <summary>
        /// OCR Environment Settings.
        /// </summary>
        public OcrSetting OcrSettings
        {
            get { return ocrSetting; }
            set { ocrSetting = value; }
        }

        public OcrFilterSetting()
        {
            OcrSettings = new OcrSetting();
        }

        #region IImageFilterSetting メンバ

        public IImageFilter CreateFilter()
        {
            // Load Filter assembly from 
            string currentLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            Assembly filterAssembly = System.Reflection.Assembly.LoadFile(Path.Combine(currentLocation, "OCRFilter.dll"));

            filter = (IImageFilter)filterAssembly.CreateInstance("Mivolix.Imaging.Filter.OCRFilter");

            filter.SetFilterProperty("DetectAllArea_Enabled", OcrSettings.DetectAllArea);
            filter.SetFilterProperty("TargetArea", OcrSettings.TargetArea);

            // OcrMode = 0: OCR-A mode, = 1: OCR-B mode
            if (OcrFontType.OCRA == OcrSettings.FontType)
            {
                // Only OCRA maps to mode 0; any other font value, including ones added later,
                // falls into mode 1.
                filter.SetFilterProperty("OcrMode", 0);
            }
            else
            {
                filter.SetFilterProperty("OcrMode", 1);
            }
            // True only for the exact union of the four character classes; a subset such as
            // Numeric | Symbol gives false here, while the matching per-class flags below are
            // true.
            filter.SetFilterProperty("AllCharacterType_Enabled", 
                ((OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.
                CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol)
            == OcrSettings.TargetCharacter));
            filter.SetFilterProperty("NumericCharacter_Enabled", 
                OcrTargetCharacter.Numeric == (OcrSettings.TargetCharacter & OcrTargetCharacter.Numeric));
            filter.SetFilterProperty("SmallAlphabetType_Enabled",
                OcrTargetCharacter.SmallAlphabet == (OcrSettings.TargetCharacter & OcrTargetCharacter.SmallAlphabet));
            filter.SetFilterProperty("CapitalAlphabetCharacter_Enabled",
                OcrTargetCharacter.CapitalAlphabet == (OcrSettings.TargetCharacter & OcrTargetCharacter.CapitalAlphabet));
            filter.SetFilterProperty("SymbolCharacter_Enabled", OcrTargetCharacter.Symbol == (OcrSettings.TargetCharacter 
                & OcrTargetCharacter.Symbol));

            return filter;
        }

        private static Guid typeId = new Guid ("{1372EBA2-8927-4F88-88E6-77AF2395E300}");

        public Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// Writes the TypeId key first and saves it, then lets OcrSetting write its own values into
        /// the same file and section.
        /// </summary>
        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            doc.Save(fileName);
            OcrSettings.Save(fileName, sectionName);
        }

        /// <summary>
        /// The settings are rebuilt from file and section by OcrSetting itself; the document loaded
        /// here is not used for any value.
        /// </summary>
        public void Load(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            OcrSettings = new OcrSetting(fileName, sectionName);
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Uses the OcrSetting copy constructor so the clone does not share its settings object
        /// with the original or the prototype.
        /// </summary>
        public object Clone()
        {
            return new OcrFilterSetting()
            {
                OcrSettings = new OcrSetting(OcrSettings)
            };
        }

        #endregion
    }
}
