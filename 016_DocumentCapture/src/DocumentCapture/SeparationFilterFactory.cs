/*
 * Creates separation filter settings by type Guid from a lazily built list of one prototype per
 * filter kind: fixed page count, blank page, OCR and barcode. Create returns a clone of the
 * matching prototype, so callers never receive or change the shared instances, and it returns null
 * for an unknown Guid.
 */
using System;
using System.Collections.Generic;

namespace DocumentCapture
{
    /// <summary>
    /// Defines Object factory for IImageFilterSetting interface
    /// </summary>
    public class SeparationFilterFactory
    {
        /// <summary>
        /// Built on the first Create call and kept for the process lifetime.
        /// </summary>
        private static List<IImageFilterSetting> itemPrototypes = null;

        private static void InitPrototype()
        {
            if (null == itemPrototypes)
            {
                itemPrototypes = new List<IImageFilterSetting>();

                itemPrototypes.Add(new FixedPageFilterSetting());
                itemPrototypes.Add(new BlankPageFilterSetting());
                itemPrototypes.Add(new OcrFilterSetting());
                itemPrototypes.Add(new BarcodeFilterSetting());
            }
        }

        /// <summary>
        /// Create instance of IImageFilterSetting interface
        /// </summary>
        /// <param name="typeId">Guid for the filter type attribute</param>
        /// <returns>instance of IimageFilterSetting</returns>
        public static IImageFilterSetting Create(Guid typeId)
        {
            if (null == itemPrototypes)
            {
                InitPrototype();
            }

            // Linear search over four prototypes; the first TypeId match wins, and its Clone gives
            // the caller its own default settings.
            foreach( var item in itemPrototypes)
            {
                if (item.TypeId == typeId)
                {
                    return (IImageFilterSetting)item.Clone();
                }
            }

            return null;
        }

    }
}
