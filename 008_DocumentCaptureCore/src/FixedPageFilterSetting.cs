/*
 * Describes the rule that starts a new job every fixed number of pages, and supplies its own
 * counting filter instead of loading one from a library. The counter only counts ProcessImage
 * calls and reports, through GetProperty, whether the page just counted begins a new group. Its
 * Text value marks such a separator page. The page count is clamped to 1..99999 whenever it is
 * set, including when it is loaded from an INI file.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Mivolix.Imaging.Filter;

namespace DocumentCapture.Core
{
    public class FixedPageFilterSetting : IImageFilterSetting
    {
        private static Guid typeId = new Guid("F6DE03F5-703F-4163-AEE7-6B5FAEEB6072");

        private int separationPageCount = 3;
        public int SeparationPageCount
        {
          get
          {
            return this.separationPageCount;
          }
          set
          {
            // For example, 0 becomes 1 and 150000 becomes 99999.
            this.separationPageCount = Math.Max( 1, Math.Min( value, 99999 ) );
          }
        }

        public Mivolix.Imaging.Filter.IImageFilter CreateFilter()
        {
          return new FixedPageFilterSetting.FixedPageCounter( this.SeparationPageCount );
        }
        


      
        #region IImageFilterSetting メンバ

        public Guid TypeId
        {
          get
          {
            return typeId;
          }
        }

        public void Save( string fileName, string sectionName )
        {
          IniDocument doc = new IniDocument();
          doc.Load( fileName );

          doc.SetValueAsString( sectionName, "TypeId", this.TypeId.ToString() );

          doc.SetValueAsInt( sectionName, "SeparationPageCount", this.SeparationPageCount );

          doc.Save( fileName );
        }

        public void Load( string fileName, string sectionName )
        {
          IniDocument doc = new IniDocument();
          doc.Load( fileName );

          // A missing key yields 1, not the field's starting value of 3.
          this.SeparationPageCount = doc.GetValueAsInt( sectionName, "SeparationPageCount", 1 );
        }

        public object Clone()
        {
          FixedPageFilterSetting clone = new FixedPageFilterSetting();
          clone.SeparationPageCount = this.SeparationPageCount;
          return clone;
        }

        #endregion

        class FixedPageProperty : IImageProperty
        {
            bool isSeparator;

            public FixedPageProperty( bool isSeparator )
            {
                this.isSeparator = isSeparator;
            }

            public object GetData( string keyName )
            {
                // Only the Text key of a separator page has a value; every other key, and every
                // non-separator page, returns null.
                if ( keyName=="Text" && isSeparator ) return "<Fixed Page>";
                return null;
            }
        }

        class FixedPageCounter : Mivolix.Imaging.Filter.IImageFilter
        {
          int separationPage = 1;
          int index = 0;

          public FixedPageCounter( int separationPage )            
          {
            this.separationPage = Math.Max( 1, separationPage );
          }


          #region IImageFilter メンバ

          public void Cancel()
          {
            throw new NotSupportedException();
          }

          public IImageProperty GetProperty(int index)
          {
              // The result depends only on the count of processed pages, not on the argument. With
              // separationPage 3, after the 4th, 7th and 10th ProcessImage calls index - 1 is 3, 6
              // and 9, so those pages are separators, while after the 1st call it is 0 and the
              // page is not.
              return new FixedPageProperty( ( this.index - 1 )>0 && ( this.index - 1 ) % separationPage == 0 );
          }

          static Guid typeId = new Guid( "178C8F4C-85BE-4718-8F81-D70A62C6466C" );

          public Guid Id
          {
            get { return typeId; }
          }

          public void ProcessImage(Bitmap bmp)
          {
            if ( this.ProgressChanged != null ) this.ProgressChanged( this, new ProgressChangedEventArgs( 100, null ) );
            index++;
          }

          public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

          public int PropertyCount
          {
            get { return 1; }
          }

          public void SetFilterProperty(string key, object value)
          {
            throw new NotSupportedException();
          }

          #endregion
        }
       
    }
}
