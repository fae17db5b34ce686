/*
 * Holds the detection level for blank-page separation and creates the matching filter, loaded at
 * run time from BlankPageFilter.dll next to the executing assembly. The level travels to the
 * filter and to the INI file as its integer enum value. Load accepts only values defined by the
 * enum and falls back to Low otherwise.
 */
using System;
using System.Linq;
using Mivolix.Imaging.Filter;
using System.IO;
using System.Reflection;

namespace DocumentCapture
{
    /// <summary>
    /// Implementation of IImageFilterSetting interface for Blank page detection.
    /// </summary>
    public class BlankPageFilterSetting : IImageFilterSetting, ICloneable
    {
        private IImageFilter filter;
        /// <summary>
        /// Starts at the enum's default value until Load or the setter assigns one.
        /// </summary>
        private BlankPageDetectionLevel detectionLevel;

        /// <summary>
        /// Blank page detection level
        /// </summary>
        public BlankPageDetectionLevel DetectionLevel
        {
            get { return detectionLevel; }
            set { detectionLevel = value; }
        }

        #region IImageFilterSetting メンバ

        public IImageFilter CreateFilter()
        {
            // Load Filter assembly from 
            string currentLocation = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            Assembly filterAssembly = System.Reflection.Assembly.LoadFile(Path.Combine(currentLocation, "BlankPageFilter.dll"));

            filter = (IImageFilter)filterAssembly.CreateInstance("Mivolix.Imaging.Filter.BlankPageFilter");
            // The filter receives the level as a plain int under "Prop_DetectionLevel".
            filter.SetFilterProperty("Prop_DetectionLevel",(int) DetectionLevel);

            return filter;
        }

        private static Guid typeId = new Guid ("{1FE376E5-5B85-4C28-BA2A-2636CE21B435}");

        public Guid TypeId
        {
            get { return typeId; }
        }

        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            doc.SetValueAsString(sectionName, "TypeId", TypeId.ToString());

            doc.SetValueAsInt(sectionName, "BlankPageDetectionLevel", (int)DetectionLevel);

            doc.Save(fileName);
        }


        /// <summary>
        /// A missing key reads as 1, and any value not defined in BlankPageDetectionLevel is
        /// replaced by Low; a stored 42, for example, loads as Low.
        /// </summary>
        public void Load(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);
            int readValue =doc.GetValueAsInt(sectionName, "BlankPageDetectionLevel", 1);

            DetectionLevel = BlankPageDetectionLevel.Low;
            if (true == Enum.IsDefined(typeof(BlankPageDetectionLevel), readValue))
            {
                DetectionLevel = (BlankPageDetectionLevel)readValue;
            }
        }

        #endregion

        #region ICloneable メンバ

        /// <summary>
        /// The level is a value type, so copying the field gives a fully independent clone.
        /// </summary>
        public object Clone()
        {
            return new BlankPageFilterSetting()
            {
                DetectionLevel = this.detectionLevel
            };
        }

        #endregion
    }
}
