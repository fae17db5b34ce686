/*
 * Describes the OCR separation rule. It holds an OcrSetting, turns it into a text-recognition
 * image filter created from a library loaded at run time from the directory of this assembly, and
 * saves or loads it in one INI section. The factory matches the TypeId, clones the prototype and
 * then calls Load, which replaces OcrSettings with one read from the file and section. Clone
 * copies the settings through OcrSetting's copy constructor, so a clone and its source hold
 * separate OcrSetting objects.
 */
using System;
using System.Reflection;
using System.IO;

namespace DocumentCapture.Core
{
    /// <summary>
    /// OCRフィルターの設定を保持します。
    /// </summary>
    public class OcrFilterSetting : IImageFilterSetting
    {
        private static Guid typeId = new Guid("1372EBA2-8927-4F88-88E6-77AF2395E300");
        Mivolix.Imaging.Filter.IImageFilter filter;

        OcrSetting ocrSetting;
        public OcrSetting OcrSettings
        {
          get
          {
            return this.ocrSetting;
          }
          set
          {
            this.ocrSetting = value;
          }
        }



        /// <summary>
        /// コンストラクタ
        /// </summary>
        public OcrFilterSetting()
        {
          this.OcrSettings = new OcrSetting();
        }

        /// <summary>
        /// OCRフィルターを作成します。
        /// </summary>
        public Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
            string path = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
            // Assembly.LoadFile throws if the library is missing from that directory, and the cast
            // below throws if the created type does not implement IImageFilter.
            Assembly assembly = Assembly.LoadFile( Path.Combine( path, "OCRFilter.dll" ) );
            
            this.filter = ( Mivolix.Imaging.Filter.IImageFilter ) assembly.CreateInstance( "Mivolix.Imaging.Filter.OCRFilter" );

            filter.SetFilterProperty("DetectAllArea_Enabled", OcrSettings.DetectAllArea);
            filter.SetFilterProperty("TargetArea", OcrSettings.TargetArea);
            // OcrMode is 0 only for OCRA; every other font type maps to 1.
            if (OcrSettings.FontType == OcrFontType.OCRA)
                filter.SetFilterProperty("OcrMode", 0);
            else
                filter.SetFilterProperty("OcrMode", 1);
            // True only when TargetCharacter is exactly all four character groups combined; a
            // subset such as Numeric | Symbol leaves it false and enables just those two flags
            // below.
            filter.SetFilterProperty("AllCharacterType_Enabled", (OcrTargetCharacter.SmallAlphabet | OcrTargetCharacter.CapitalAlphabet | OcrTargetCharacter.Numeric | OcrTargetCharacter.Symbol) == OcrSettings.TargetCharacter);
            filter.SetFilterProperty("NumericCharacter_Enabled", (OcrSettings.TargetCharacter & OcrTargetCharacter.Numeric) != 0);
            filter.SetFilterProperty("SmallAlphabetType_Enabled", (OcrSettings.TargetCharacter & OcrTargetCharacter.SmallAlphabet) != 0);
            filter.SetFilterProperty("CapitalAlphabetCharacter_Enabled", (OcrSettings.TargetCharacter & OcrTargetCharacter.CapitalAlphabet) != 0);
            filter.SetFilterProperty("SymbolCharacter_Enabled", (OcrSettings.TargetCharacter & OcrTargetCharacter.Symbol) != 0);

            return filter;
        }




        /// <summary>
        /// フィルタに紐づいた識別用のGuidを返します。
        /// </summary>
        public Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// OCRの設定項目をiniファイルに保存します。
        /// </summary>
        public void Save( string fileName, string sectionName )
        {
            IniDocument doc = new IniDocument();

            doc.Load( fileName );
            doc.SetValueAsString( sectionName, "TypeId", this.TypeId.ToString() );

            doc.Save( fileName );

            this.OcrSettings.Save( fileName, sectionName );
        }


        /// <summary>
        /// OCRの設定項目をiniファイルから読み込む
        /// </summary>
        public void Load( string fileName, string sectionName )
        {
            IniDocument doc = new IniDocument();
            doc.Load( fileName );

            this.OcrSettings = new OcrSetting( fileName, sectionName );
        }

        /// <summary>
        /// copyコンストラクタ
        /// </summary>
        public object Clone()
        {
            OcrFilterSetting clone = new OcrFilterSetting();

            clone.OcrSettings = new OcrSetting( this.OcrSettings );

            return clone;
        }
    }
}
