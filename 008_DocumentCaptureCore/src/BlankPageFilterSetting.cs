/*
 * Describes the blank-page separation rule, whose only setting is a BlankPageDetectionLevel passed
 * to a blank-page filter created from a library loaded at run time. Save writes the TypeId and the
 * level as an integer in one INI section, and Load reads the level back, checking that the stored
 * number is a defined level. Clone copies the level, which is all the state this class has.
 */
using System;
using System.Reflection;
using System.IO;

namespace DocumentCapture.Core
{
    /// <summary>
    /// 白紙ページフィルターの設定を保持します。
    /// </summary>
    public class BlankPageFilterSetting : IImageFilterSetting
    {
        private static Guid typeId = new Guid("1FE376E5-5B85-4C28-BA2A-2636CE21B435");
        Mivolix.Imaging.Filter.IImageFilter filter;

        /// <summary>
        /// 検知レベルを取得、設定する。(BlankPageDetectionLevel)
        /// </summary>
        BlankPageDetectionLevel detectionLevel;
        public BlankPageDetectionLevel DetectionLevel
        {
          get
          {
            return this.detectionLevel;
          }
          set
          {
            this.detectionLevel = value;
          }
        }

        /// <summary>
        /// When false, the job runner's separation pass skips pages marked as duplex back sides.
        /// </summary>
        public bool ApplyBacksideOfDuplex { get; set; }

        /// <summary>
        /// 白紙ページフィルターを作成します。
        /// </summary>
        public Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
            string path = Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
            Assembly assembly = Assembly.LoadFile( Path.Combine( path, "BlankPageFilter.dll" ) );
            this.filter = ( Mivolix.Imaging.Filter.IImageFilter ) assembly.CreateInstance( "Mivolix.Imaging.Filter.BlankPageFilter" );
            // The filter receives the enum's integer value, the same number Save writes, so the
            // enum's numbering has to stay stable for saved files and the filter to agree.
            filter.SetFilterProperty("Prop_DetectionLevel", (int)DetectionLevel);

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
        /// 白紙ページフィルターの設定項目をiniファイルに保存します。
        /// </summary>
        public void Save( string fileName, string sectionName )
        {
            IniDocument doc = new IniDocument();

            doc.Load( fileName );
            doc.SetValueAsString( sectionName, "TypeId", this.TypeId.ToString() );
            doc.SetValueAsInt( sectionName, "BlankPageDetectionLevel", (int)this.DetectionLevel );

            doc.Save( fileName );
        }

        /// <summary>
        /// 白紙ページフィルターの設定項目をiniファイルから読み込みます。
        /// </summary>
        public void Load( string fileName, string sectionName )
        {
            IniDocument doc = new IniDocument();
            doc.Load( fileName );

            // A missing key reads as 1. A stored value that is not a defined
            // BlankPageDetectionLevel, such as 42, leaves the level at the Low set on the next
            // line.
            int iDetectionLevel = doc.GetValueAsInt( sectionName, "BlankPageDetectionLevel", 1 );
            this.DetectionLevel = BlankPageDetectionLevel.Low ;

            if ( Enum.IsDefined( typeof( BlankPageDetectionLevel ), iDetectionLevel ) )
            {
                this.DetectionLevel = ( BlankPageDetectionLevel ) iDetectionLevel;
            }
        }

        /// <summary>
        /// copyコンストラクタ
        /// </summary>
        public object Clone()
        {
            BlankPageFilterSetting clone = new BlankPageFilterSetting();

            clone.DetectionLevel = this.DetectionLevel;

            return clone;
        }
    }
}
