/*
 * Describes the barcode separation rule. It holds a BarcodeSetting, turns it into a
 * barcode-reading image filter, and stores itself in an INI section tagged with its type GUID. The
 * filter class is created from a library loaded at run time from the directory of this assembly.
 * SeparationFilterFactory finds this class by that GUID, clones it, and then calls Load with the
 * item's section, so TypeId must stay unchanged for saved files to load. CreateFilter builds a new
 * filter from the current settings on every call.
 */
using System;
using System.IO;
using System.Reflection;

namespace DocumentCapture.Core
{
    public class BarcodeFilterSetting : IImageFilterSetting
    {
        /// <summary>
        /// Written as the TypeId key of every saved item and matched by SeparationFilterFactory on
        /// load; changing it makes files saved earlier skip this rule.
        /// </summary>
        private static Guid typeId = new Guid("8F9CBC59-015E-4A28-86C2-00DC8C44B667");
        Mivolix.Imaging.Filter.IImageFilter filter;

        BarcodeSetting barcodeSetting;
        public BarcodeSetting BarcodeSettings
        {
          get { return barcodeSetting; }
          set { barcodeSetting = value; }
        }

        public BarcodeFilterSetting()
        {
          BarcodeSettings = new BarcodeSetting();
        }

        public Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {   
            string path = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
            Assembly assembly = Assembly.LoadFile( Path.Combine( path, "OBRFilter.dll" ) );
    
            filter = ( Mivolix.Imaging.Filter.IImageFilter ) assembly.CreateInstance( "Mivolix.Imaging.Filter.OBRFilter" );

            filter.SetFilterProperty("DetectAllArea_Enabled", BarcodeSettings.DetectAllArea);
            filter.SetFilterProperty("TargetArea", BarcodeSettings.TargetArea);
            // True only when TargetType equals exactly the union of the seven types; for example,
            // CODE39 | QR gives false here, while CODE39_Enabled and QR_Enabled below are true.
            filter.SetFilterProperty("AllType_Enabled", (BarcodeType.CODABAR | BarcodeType.CODE128 | BarcodeType.CODE39 | BarcodeType.UPC | BarcodeType.ITF | BarcodeType.QR | BarcodeType.PDF417) == BarcodeSettings.TargetType);
            filter.SetFilterProperty("CODABAR_Enabled", (BarcodeSettings.TargetType & BarcodeType.CODABAR) != 0);
            filter.SetFilterProperty("CODE128_Enabled", (BarcodeSettings.TargetType & BarcodeType.CODE128) != 0);
            filter.SetFilterProperty("CODE39_Enabled", (BarcodeSettings.TargetType & BarcodeType.CODE39) != 0);
            filter.SetFilterProperty("ITF_Enabled", (BarcodeSettings.TargetType & BarcodeType.ITF) != 0);
            filter.SetFilterProperty("PDF417_Enabled", (BarcodeSettings.TargetType & BarcodeType.PDF417) != 0);
            filter.SetFilterProperty("QR_Enabled", (BarcodeSettings.TargetType & BarcodeType.QR) != 0);
            filter.SetFilterProperty("UPC_Enabled", (BarcodeSettings.TargetType & BarcodeType.UPC) != 0);

            return filter;
        }




        public Guid TypeId
        {
            get { return typeId; }
        }

        public void Save( string fileName, string sectionName )
        {
            IniDocument doc = new IniDocument();

            doc.Load( fileName );
            // The TypeId is written and saved to the file before the same file and section are
            // passed to BarcodeSetting.Save.
            doc.SetValueAsString( sectionName, "TypeId", TypeId.ToString() );

            doc.Save( fileName );

            BarcodeSettings.Save( fileName, sectionName );
        }
        public void Load( string fileName, string sectionName )
        {
            IniDocument doc = new IniDocument();

            doc.Load( fileName );

            BarcodeSettings = new BarcodeSetting( fileName, sectionName );
        }

        public object Clone()
        {
            BarcodeFilterSetting clone = new BarcodeFilterSetting();
            clone.BarcodeSettings = (BarcodeSetting)this.BarcodeSettings.Clone();
            return clone;
        }
    }
}
