/*
 * Naming item that renders a date, optionally followed by '-' and a time, in one of several fixed
 * patterns. The moment shown is captured at construction, replaced by UpdateTime, or taken fresh
 * on every ToString when UseCurrentTime is set. Only the folder flag and the two formats are
 * persisted. The stored moment and UseCurrentTime are not, so an item rebuilt by Create holds the
 * moment it was constructed.
 */
using System;
using System.Globalization;

namespace JobCore
{
    public class DateTimeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        public DateFormat DateFormat
        {
            get { return dateFormat; }
        }

        public TimeFormat TimeFormat
        {
            get { return timeFormat; }
        }

        /// <summary>
        /// The moment rendered by ToString; replaced only by UpdateTime, or by ToString when
        /// UseCurrentTime is true.
        /// </summary>
        DateTime dateTime;
        bool isDirectory;
        /// <summary>
        /// Constructors that do not set timeFormat leave it at the enum's default value.
        /// </summary>
        private TimeFormat timeFormat;
        DateFormat dateFormat;

        /// <summary>
        /// Not persisted and not copied by Clone; every constructor sets it to false.
        /// </summary>
        internal bool UseCurrentTime
        {
            get;
            set;
        }

        private Guid typeId = new Guid("9BE18BDD-6A20-4D8F-AB58-54C3E136ED21");

        /// <summary>
        /// Create date time character naming rule with the specified date and time.
        /// </summary>
        /// <param name="dateTime">Date and time</param>
        public DateTimeCharacterNamingItem(DateTime dateTime)
        {
            this.dateTime = dateTime;
            dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }

        /// <summary>
        /// Create date time character naming rule with the specified date and time.
        /// </summary>
        /// <param name="dateTime">Date and time</param>
        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = TimeFormat.None;
            UseCurrentTime = false;
        }

        /// <summary>
        /// Create date time character naming rule with the specified date and time.
        /// </summary>
        /// <param name="dateTime">Date and time</param>
        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;

            this.timeFormat = timeFormat;

            UseCurrentTime = false;
        }

        public DateTimeCharacterNamingItem()
        {
            dateTime = DateTime.Now;
            dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }


        public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory)
        {
            this.dateTime = dateTime;
            dateFormat = GetDefaultDateFormat();
            this.isDirectory = isDirectory;

            UseCurrentTime = false;
        }

        /// <summary>
        /// Reads CurrentUICulture rather than CurrentCulture, and matches en-US by LCID, so other
        /// English cultures such as en-GB get day-month-year.
        /// </summary>
        public static DateFormat GetDefaultDateFormat()
        {
            System.Globalization.CultureInfo current_locale_setting = System.Threading.Thread.CurrentThread.CurrentUICulture;

            if (current_locale_setting.ThreeLetterISOLanguageName == "jpn" ||
                current_locale_setting.ThreeLetterISOLanguageName == "kor" ||
                current_locale_setting.TwoLetterISOLanguageName == "zh")
            { // Japanese, Korean or Chinese
                return DateFormat.YYYYMMDD;
            }
            else if (current_locale_setting.LCID == System.Globalization.CultureInfo.GetCultureInfo("en-us").LCID)
            { // Language is US English
                return DateFormat.MMDDYYYY;
            }
            else
            { // Other language, so set to day-month-year
                return DateFormat.DDMMYYYY;
            }
        }

        public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory, DateFormat dateFormat, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.isDirectory = isDirectory;
            this.dateFormat = dateFormat;
            this.timeFormat = timeFormat;

            UseCurrentTime = false;
        }

        /// <summary>
        /// Example: YYYY_MM_DD with HH_MM_SS gives yyyy-MM-dd-HH-mm-ss text, with the same hyphen
        /// joining date and time; with TimeFormat.None only the date is returned.
        /// </summary>
        public override string ToString()
        {
            // Refreshing here makes each call show the moment of rendering rather than the moment
            // of construction.
            if (UseCurrentTime) {
                dateTime = DateTime.Now;
            }

            string dateString = GetDateString();

            if (this.TimeFormat != TimeFormat.None) {
                return dateString + "-" + GetTimeString();
            }
            return dateString;
        }

        private string GetTimeString()
        {
            // Any value without its own case, HHMMSS included, uses the compact HHmmss pattern; HH
            // is the 24-hour clock.
            switch (this.TimeFormat)
            {
                case TimeFormat.HHdotMMdotSS:
                    return dateTime.ToString("HH.mm.ss");
                case TimeFormat.HH_MM_SS:
                    return dateTime.ToString("HH-mm-ss");
                case TimeFormat.HHMMSS:
                default:
                    return dateTime.ToString("HHmmss");
            }
        }

        private string GetDateString()
        {
            // Unlisted values fall back to yyyyMMdd; all patterns are formatted with the current
            // culture's calendar.
            switch (dateFormat)
            {
                case DateFormat.YYYY_MM_DD:
                    return dateTime.ToString("yyyy-MM-dd");
                case DateFormat.YYYYMMDD:
                    return dateTime.ToString("yyyyMMdd");
                case DateFormat.DDMMYYYY:
                    return dateTime.ToString("ddMMyyyy");
                case DateFormat.DD_MM_YYYY:
                    return dateTime.ToString("dd-MM-yyyy");
                case DateFormat.MMDDYYYY:
                    return dateTime.ToString("MMddyyyy");
                case DateFormat.MM_DD_YYYY:
                    return dateTime.ToString("MM-dd-yyyy");
                default:
                    return dateTime.ToString("yyyyMMdd");

            }
        }

        #region INamingSchemeItem Members

        public bool IsDirectory
        {
            get { return isDirectory; }
        }

        public Guid TypeId
        {
            get { return typeId; }
        }

        public void Save(IniDocument document, string sectionName)
        {
            document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            // Formats are stored as their integer enum values, so changing member values would
            // change the meaning of saved files.
            document.SetValueAsInt(sectionName, "DateFormat", (int)dateFormat);
            document.SetValueAsInt(sectionName, "TimeFormat", (int)TimeFormat);
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;

            // A missing key reads as 0 and, like any stored number, is applied only if it is a
            // defined member; otherwise the format set by the constructor stays.
            int format = document.GetValueAsInt(sectionName, "DateFormat", 0);
            if (Enum.IsDefined(typeof(DateFormat), format))
            {
                dateFormat = (DateFormat)format;
            }
            format = document.GetValueAsInt(sectionName, "TimeFormat", 0);
            if (Enum.IsDefined(typeof(TimeFormat), format))
            {
                timeFormat = (TimeFormat)format;
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// Copies the moment, the folder flag and both formats; the constructor resets
        /// UseCurrentTime to false.
        /// </summary>
        public object Clone()
        {
            return new DateTimeCharacterNamingItem(dateTime, isDirectory, dateFormat, timeFormat);
        }

        #endregion

        /// <summary>
        /// Captures the current moment once; later ToString calls keep returning it until the next
        /// call here.
        /// </summary>
        internal void UpdateTime()
        {
            dateTime = DateTime.Now;
        }
    }
}
