/*
 * Holds the whole job-separation configuration: two switches and an ordered list of rule settings,
 * persisted in an INI file. Load reads the header section, then for each item section asks
 * SeparationFilterFactory for a fresh setting by its TypeId and lets that setting load its own
 * keys. Save writes the header first and then lets each item write its own section. The public
 * overloads use the JobSeparation section, and the internal ones prefix it with a parent section
 * name, so one file can hold several configurations.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Globalization;

namespace DocumentCapture.Core
{
    public class JobSeparationSetting
    {
        const string SaveKey = "JobSeparation";

        bool useJobSeparation;
        public bool UseJobSeparation
        {
          get { return this.useJobSeparation; }
          set { this.useJobSeparation = value; }
        }

        // 分離したページを削除する場合true
        bool deleteSeparatorPage;
        public bool DeleteSeparatorPage
        {
          get { return this.deleteSeparatorPage; }
          set { this.deleteSeparatorPage = value; }
        }
        
        public int FilterCount
        {
          get { return items.Count; }
        }

        /// <summary>
        /// Order matters: SelectFilter moves a rule to index 0, and items are saved and reloaded
        /// under Item0, Item1 and so on in this order.
        /// </summary>
        List<IImageFilterSetting> items = new List<IImageFilterSetting>();

        public JobSeparationSetting()
        {
          this.UseJobSeparation = false;
          this.DeleteSeparatorPage = false;
        }

        /// <summary>
        /// Load reads both switches with a default of 0, so missing keys leave them false.
        /// </summary>
        public JobSeparationSetting( string fileName )
        {
          this.Load( fileName );
        }

        public JobSeparationSetting( JobSeparationSetting jobSeparationSetting )
        {
          this.UseJobSeparation = jobSeparationSetting.UseJobSeparation;
          this.DeleteSeparatorPage = jobSeparationSetting.DeleteSeparatorPage;

          for ( int i = 0; i < jobSeparationSetting.FilterCount; i++ )
          {
            // The copy gets its own list filled with clones, so adding or removing rules in one
            // object does not affect the other.
            items.Add( (IImageFilterSetting)jobSeparationSetting.GetItem( i ).Clone() );
          }
        }

        public void AddFilter( IImageFilterSetting filter )
        {
            if ( filter != null ) items.Add( filter );            
        }
      
        public IImageFilterSetting GetItem( int index )
        {
          // Out-of-range indexes, including negative ones, give null instead of throwing.
          if ( !( 0 <= index && index < items.Count ) ) return null;

          return items[ index ];
        }

        public void Load(string fileName)
        {
          IniDocument doc = new IniDocument();
          doc.Load( fileName );

          this.UseJobSeparation = doc.GetValueAsInt( SaveKey, "UseJobSeparation", 0 ) != 0;
          this.DeleteSeparatorPage = doc.GetValueAsInt( SaveKey, "DeleteSeparatorPage", 0 ) != 0;

          // ItemCount drives the loop, so any ItemN sections beyond that count are ignored.
          int itemCount = doc.GetValueAsInt( SaveKey, "ItemCount", 0 );
          this.items.Clear();

          for ( int i = 0; i < itemCount; i++ )
          {
            string sectionName = "JobSeparation.Item" + i.ToString( CultureInfo.InvariantCulture );

            // new Guid throws FormatException on a malformed TypeId. A missing key gives the empty
            // GUID and the section is skipped, as is an unknown TypeId, so the loaded list can be
            // shorter than ItemCount and later items move down in index.
            Guid typeId = new Guid( doc.GetValueAsString( sectionName, "TypeId", Guid.Empty.ToString() ) );
            if ( typeId != Guid.Empty )
            {
              IImageFilterSetting item = SeparationFilterFactory.Create( typeId );
              if ( item != null )
              {
                item.Load( fileName, sectionName );
                this.items.Add( item );
              }
            }
          }
        }

        internal void Load( string fileName, string parentSection )
        {
            IniDocument doc = new IniDocument();
            doc.Load( fileName );
            // With parentSection "Scan1", the header is read from Scan1.JobSeparation and the
            // items from Scan1.JobSeparation.Item0 onward.
            string section = parentSection + ".JobSeparation";

            this.UseJobSeparation = doc.GetValueAsInt( section, "UseJobSeparation", 0 ) != 0;
            this.DeleteSeparatorPage = doc.GetValueAsInt( section, "DeleteSeparatorPage", 0 ) != 0;

            int itemCount = doc.GetValueAsInt( section, "ItemCount", 0 );
            this.items.Clear();

            for ( int i = 0; i < itemCount; i++ )
            {
              string sectionName = parentSection + ".JobSeparation.Item" + i.ToString( CultureInfo.InvariantCulture );

              Guid typeId = new Guid( doc.GetValueAsString( sectionName, "TypeId", Guid.Empty.ToString() ) );
              if ( typeId != Guid.Empty )
              {
                IImageFilterSetting item = SeparationFilterFactory.Create( typeId );
                if ( item != null )
                {
                  item.Load( fileName, sectionName );
                  this.items.Add( item );
                }
              }
            }
        }

        public void Save(string fileName)
        {
          IniDocument doc = new IniDocument();
          doc.Load( fileName );

          doc.SetValueAsInt( SaveKey, "UseJobSeparation", this.UseJobSeparation ? 1 : 0 );
          doc.SetValueAsInt( SaveKey, "DeleteSeparatorPage", this.DeleteSeparatorPage ? 1 : 0 );
          doc.SetValueAsInt( SaveKey, "ItemCount", this.items.Count );

          // The header is written to disk before the loop because each of the shown settings' Save
          // methods loads the file itself and writes it back.
          doc.Save( fileName );

          for ( int i = 0; i < items.Count; i++ )
          {
            string sectionName = "JobSeparation.Item" + i.ToString( CultureInfo.InvariantCulture );
            IImageFilterSetting item = items[ i ];

            item.Save( fileName, sectionName );
            doc.SetValueAsString( sectionName, "TypeId", item.TypeId.ToString() );
          }
        }

        internal void Save( string file, string parentSetction )
        {
          IniDocument doc = new IniDocument();
          doc.Load( file );

          string section = parentSetction + ".JobSeparation";
          doc.SetValueAsInt( section, "UseJobSeparation", this.UseJobSeparation ? 1 : 0 );
          doc.SetValueAsInt( section, "DeleteSeparatorPage", this.DeleteSeparatorPage ? 1 : 0 );
          doc.SetValueAsInt( section, "ItemCount", this.items.Count );
          doc.Save( file );

          for ( int i = 0; i < items.Count; i++ )
          {
            string sectionName = parentSetction + ".JobSeparation.Item" + i.ToString( CultureInfo.InvariantCulture );

            IImageFilterSetting item = items[ i ];

            item.Save( file, sectionName );
            doc.SetValueAsString( sectionName, "TypeId", item.TypeId.ToString() );
          }
        }

        /// <summary>
        /// Swaps the first matching item found after index 0 into index 0. A match already at index
        /// 0 does not stop the search, and nothing changes if no item matches.
        /// </summary>
        public void SelectFilter( Guid typeId )
        {
            for ( int i = 0; i < items.Count; i++ )
            {
                if ( items[ i ].TypeId == typeId )
                {
                    if ( i > 0 && FilterCount > 1 )
                    {
                        IImageFilterSetting temp;
                        temp = items[ i ];
                        items[ i ] = items[ 0 ];
                        items[ 0 ] = temp;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first item with that TypeId, or null if none; the object returned is the one
        /// stored in the list, not a copy.
        /// </summary>
        public IImageFilterSetting GetItem( Guid typeId )
        {
            for ( int i = 0; i < items.Count; i++ )
            {
                if ( items[ i ].TypeId == typeId )
                {
                    return items[ i ];
                }
            }

        return null;
        }
    }
}
