/*
 * Holds the barcode separation settings and turns them into a barcode image filter loaded at run
 * time from OBRFilter.dll, found in the directory of the executing assembly. CreateFilter maps the
 * BarcodeType flag set onto one boolean filter property per symbology plus an all-types flag. Save
 * and Load keep the settings in an INI section tagged with this type's Guid, and Clone copies the
 * settings so that SeparationFilterFactory can hand out independent copies of its prototype.
 */
using System;
using System.Linq;
using Mivolix.Imaging.Filter;
using System.Windows.Forms;
using System.Reflection;
using System.IO;

namespace DocumentCapture
{
    /// <summary>
    /// Implementation of IImageFilterSetting interface for Barcode analysis
    /// </summary>
    public class BarcodeFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Keeps the filter most recently created; every CreateFilter call loads and configures a
        /// new instance.
        /// </summary>
        private IImageFilter filter;

        private BarcodeSetting barcodeSetting;

        /// <summary>
        /// barcode environment settings.
        /// </summary>
        public BarcodeSetting BarcodeSettings
        {
            get { return barcodeSetting; }
            set { barcodeSetting = value; }
        }

        public BarcodeFilterSetting()
        {
            BarcodeSettings = new BarcodeSetting();
        }

        #region IImageFilterSetting メンバ

        /// <summary>
        /// Each call resolves the DLL path again and creates the filter by its full type name, then
        /// pushes the area settings and the symbology flags.
        /// </summary>
        public IImageFilter CreateFilter()
        {
            // Load Filter assembly from 
            string currentLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            Assembly filterAssembly = System.Reflection.Assembly.LoadFile(Path.Combine (currentLocation, "OBRFilter.dll"));

            filter = (IImageFilter)filterAssembly.CreateInstance("Mivolix.Imaging.Filter.OBRFilter");

            filter.SetFilterProperty("DetectAllArea_Enabled", BarcodeSettings.DetectAllArea);
            filter.SetFilterProperty("TargetArea", BarcodeSettings.TargetArea);

            // True only when TargetType is exactly the union of all seven types; any missing flag
            // makes it false, even though the other per-type flags stay true.
            filter.SetFilterProperty("AllType_Enabled", (BarcodeType.CODABAR |
                BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC |
                BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417) == BarcodeSettings.TargetType);
            // Each type flag is tested by masking: for TargetType = QR | CODE39, only QR_Enabled
            // and CODE39_Enabled are true and AllType_Enabled is false.
            filter.SetFilterProperty("CODABAR_Enabled", BarcodeType.CODABAR ==
                (BarcodeSettings.TargetType & BarcodeType.CODABAR));
            filter.SetFilterProperty("CODE128_Enabled", BarcodeType.CODE128 ==
                (BarcodeSettings.TargetType & BarcodeType.CODE128));
            filter.SetFilterProperty("CODE39_Enabled", BarcodeType.CODE39 ==
                (BarcodeSettings.TargetType & BarcodeType.CODE39));
            filter.SetFilterProperty("ITF_Enabled", BarcodeType.ITF ==
                (BarcodeSettings.TargetType & BarcodeType.ITF));
            filter.SetFilterProperty("PDF417_Enabled", BarcodeType.PDF417 ==
                (BarcodeSettings.TargetType & BarcodeType.PDF417));
            filter.SetFilterProperty("QR_Enabled", BarcodeType.QR ==
                (BarcodeSettings.TargetType & BarcodeType.QR));
            filter.SetFilterProperty("UPC_Enabled", BarcodeType.UPC ==
                (BarcodeSettings.TargetType & BarcodeType.UPC));

            return filter;
        }

        private static Guid typeId = new Guid ("{8F9CBC59-015E-4A28-86C2-00DC8C44B667}");

        public Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// The TypeId key is written and saved on its own document before BarcodeSetting writes its
        /// values into the same section, so the section records which setting type owns it.
        /// </summary>
        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            doc.Save(fileName);
            BarcodeSettings.Save(fileName, sectionName);
        }

        /// <summary>
        /// Replaces BarcodeSettings with an instance read from the same file and section; the
        /// document loaded here is not consulted.
        /// </summary>
        public void Load(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            BarcodeSettings = new BarcodeSetting(fileName, sectionName);
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// Copies through BarcodeSetting.Clone instead of sharing the settings reference, so
        /// editing the copy leaves the original unchanged.
        /// </summary>
        public object Clone()
        {
            return new BarcodeFilterSetting()
            {
                BarcodeSettings = (BarcodeSetting)BarcodeSettings.Clone()
            };
        }

        #endregion
    }
}
