/*
 * Maps a saved TypeId to a new setting object by cloning one of four prototypes built on first
 * use. Create returns null for an unknown TypeId, and callers always get a clone, so the
 * prototypes themselves are never handed out or changed.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture.Core
{
    public class SeparationFilterFactory
    {
        static List<IImageFilterSetting> itemPrototypes = null;

        static void InitPrototype()
        {
            if ( itemPrototypes == null )
            {
                itemPrototypes = new List<IImageFilterSetting>();
                itemPrototypes.Add( new FixedPageFilterSetting() );
                itemPrototypes.Add( new BlankPageFilterSetting() );
                itemPrototypes.Add( new OcrFilterSetting() );
                itemPrototypes.Add( new BarcodeFilterSetting() );
            }
        }

        public static IImageFilterSetting Create( Guid typeId )
        {
            if ( itemPrototypes == null ) InitPrototype();

            foreach ( IImageFilterSetting proto in itemPrototypes )
            {
                if ( proto.TypeId == typeId )
                {
                    // Prototypes are tried in list order and the first match wins.
                    return ( IImageFilterSetting ) proto.Clone();
                }
            }

            return null;
        }
    }
}
