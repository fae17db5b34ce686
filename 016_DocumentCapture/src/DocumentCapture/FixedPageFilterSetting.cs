/*
 * Splits a scan into jobs of a fixed number of pages without any image analysis. The setting keeps
 * a page count clamped to 1..99999, persists it in an INI section tagged with its type Guid, and
 * creates a private counter filter. The counter counts processed images and marks every page that
 * starts a new group by returning the text "<Fixed Page>" from its property, so a property is
 * expected to be read after the image it belongs to has been processed.
 */
using System;
 using System.Linq;
 using Mivolix.Imaging.Filter;

namespace DocumentCapture
{
    /// <summary>
    /// Implementation of IImageFilterSetting interface for building fixed length job.
    /// </summary>
    public class FixedPageFilterSetting : IImageFilterSetting, ICloneable
    {
        /// <summary>
        /// Default group size of 3 pages for a new instance, including the factory prototype.
        /// </summary>
        private int separationPageCount = 3;

        /// <summary>
        /// Duration of page for fixed length job
        /// </summary>
        public int SeparationPageCount 
        {
            get 
            { 
                return separationPageCount; 
            }
            set 
            {
                // Clamps into 1..99999: 0 or a negative value becomes 1, and 150000 becomes 99999.
                separationPageCount = Math.Max(1, Math.Min (value, 99999));
            }
        }

        #region IImageFilterSetting メンバ

        /// <summary>
        /// create a filter instance.
        /// </summary>
        /// <returns>created filter instance.</returns>
        public IImageFilter CreateFilter()
        {
            // no file to load.
            return new FixedPageCounter (SeparationPageCount);
        }

        private static Guid typeId = new Guid ("{F6DE03F5-703F-4163-AEE7-6B5FAEEB6072}");

        /// <summary>
        /// get filter ID of this class.
        /// </summary>
        public Guid TypeId
        {
            get { return typeId; }
        }

        /// <summary>
        /// save settings in file.
        /// </summary>
        /// <param name="fileName">destionation file name.</param>
        /// <param name="sectionName">section name.</param>
        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());

            doc.SetValueAsInt(sectionName, "SeparationPageCount", SeparationPageCount);

            doc.Save(fileName);
        }

        /// <summary>
        /// load settings from file.
        /// </summary>
        /// <param name="fileName">source file name.</param>
        /// <param name="sectionName">section name.</param>
        public void Load(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            // A missing key reads as 1, and the setter still clamps whatever value is stored.
            SeparationPageCount = doc.GetValueAsInt(sectionName, "SeparationPageCount", 1);
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// duplicates the instance
        /// </summary>
        /// <returns>duplicated instance</returns>
        public object Clone()
        {
            return new FixedPageFilterSetting()
            {
                SeparationPageCount = this.SeparationPageCount
            };
        }

        #endregion

        /// <summary>
        /// Page property class for fixed length job
        /// </summary>
        private class FixedPageProperty : IImageProperty
        {
            /// <summary>
            /// Fixed once at construction; only separator pages answer the "Text" key.
            /// </summary>
            bool isSeparator = false;

            public FixedPageProperty(bool isSeparator)
            {
                this.isSeparator = isSeparator;
            }

            /// <summary>
            /// Returns "&lt;Fixed Page&gt;" for "Text" on a separator page and null for every other
            /// key or page.
            /// </summary>
            public object GetData(string keyName)
            {
                if (keyName == "Text" && isSeparator)
                {
                    return "<Fixed Page>";
                }
                return null;
            }
        }

        /// <summary>
        /// Filter class for building fixed length job.
        /// </summary>
        private class FixedPageCounter : IImageFilter
        {
            /// <summary>
            /// Group size, forced to at least 1 again here so the modulo below can never divide by
            /// zero.
            /// </summary>
            private int separationPage;
            /// <summary>
            /// Number of images processed so far; it is never reset, so one counter serves one run.
            /// </summary>
            private int index = 0;

            public FixedPageCounter(int separationPage)
            {
                this.separationPage = Math.Max(1, separationPage);
            }

            public void Cancel()
            {
            }

            /// <summary>
            /// The argument is ignored; the result depends only on how many images were processed.
            /// With separationPage 3, index 4 gives 3 % 3 == 0 and marks a separator, as do 7 and
            /// 10, while index 1 gives 0, which fails the &gt; 0 test, so the first page of the run
            /// is never marked.
            /// </summary>
            public IImageProperty GetProperty(int index)
            {
                return new FixedPageProperty(
                    (this.index - 1 > 0) && ((this.index - 1) % separationPage == 0));
            }

            public Guid Id
            {
                // Returns a new Guid object on each call, but always with the same value.
                get { return new Guid("{178C8F4C-85BE-4718-8F81-D70A62C6466C}"); }
            }

            /// <summary>
            /// Reports completion before counting, so a handler that reads the property during
            /// ProgressChanged still sees the count of the previous image.
            /// </summary>
            public void ProcessImage(System.Drawing.Bitmap bmp)
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(this, new System.ComponentModel.ProgressChangedEventArgs (100, null));
                }
                index++;
            }

            public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

            public int PropertyCount
            {
                get { return 1; }
            }

            public void SetFilterProperty(string key, object value)
            {
            }
        }
    }
}
