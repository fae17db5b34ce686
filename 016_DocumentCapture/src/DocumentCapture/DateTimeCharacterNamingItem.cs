/*
 * Turns a stored date and time into a name part for a file or folder. The date order is set
 * explicitly or taken from the current UI culture, and the time can be appended in one of three
 * styles. ToString may first refresh the stored time, then joins the date and, unless the time
 * format is None, the time with a hyphen. Save and Load keep only the folder flag and the two
 * formats, never the stored time.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using System.Threading;

namespace DocumentCapture
{
    /// <summary>
    /// 時刻情報を文字列化する INamingSchemeItem の実装クラスです。
    /// </summary>
    public class DateTimeCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        /// <summary>
        /// Stays None unless a constructor or Load sets it, so the constructors that take no time
        /// format produce a date-only string.
        /// </summary>
        private TimeFormat timeFormat = DocumentCapture.TimeFormat.None;
        private DateFormat dateFormat = DocumentCapture.DateFormat.YYYYMMDD;
        private DateTime dateTime;
        private Guid typeId = new Guid("9BE18BDD-6A20-4D8F-AB58-54C3E136ED21");
        private bool isDirectory;

        /// <summary>
        /// 日時のフォーマットを取得します。
        /// </summary>
        public DateFormat DateFormat
        {
            get { return dateFormat; }
        }

        /// <summary>
        /// 時刻のフォーマットを取得します。
        /// </summary>
        public TimeFormat TimeFormat
        {
            get { return timeFormat; }
        }

        /// <summary>
        /// When true, every ToString call replaces the stored time with the current clock. When
        /// false, the time fixed at construction or by UpdateTime is used. Every constructor resets
        /// it to false, and Clone does not copy it.
        /// </summary>
        internal bool UseCurrentTime { get; set; }

        public DateTimeCharacterNamingItem(DateTime dateTime)
        {
            this.dateTime = dateTime;
            dateFormat = GetDefaultDateFormat();
            UseCurrentTime = false;
        }

        public DateTimeCharacterNamingItem(DateTime dateTime,DateFormat format)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = DocumentCapture.TimeFormat.None;
            UseCurrentTime = false;
        }

        public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format, TimeFormat timeFormat)
        {
            this.dateTime = dateTime;
            this.dateFormat = format;
            this.timeFormat = timeFormat;
            UseCurrentTime = false;
        }

        public DateTimeCharacterNamingItem()
        {
            this.dateTime = System.DateTime.Now;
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
        /// Reads the UI culture, not the formatting culture. Japanese, Korean and every Chinese
        /// culture get year-month-day, LCID 1033 gets month-day-year, and every other culture gets
        /// day-month-year.
        /// </summary>
        public static DateFormat GetDefaultDateFormat()
        {
            CultureInfo info = System.Threading.Thread.CurrentThread.CurrentUICulture;

            // Lan gat nhat thi theo kieu 年 月 日 -> YYYYMMDD
            if (info.ThreeLetterISOLanguageName == "jpn" || info.ThreeLetterISOLanguageName == "kor" || info.TwoLetterISOLanguageName == "zh")
			{
				return DateFormat.YYYYMMDD;
			}
			else if (info.LCID == 1033) // US
			{
				return DateFormat.MMDDYYYY;
			}
			else
			{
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
        /// 時刻の文字列表現を取得します。
        /// </summary>
        /// <returns>時刻の文字列表現。</returns>
        public override string ToString()
        {
            if(UseCurrentTime)
            {
                dateTime = DateTime.Now;
            }
            string dateStr = GetDateString();

            // With HH_MM_SS at 14:07:09 this appends -14-07-09 after the date.
            if(TimeFormat != DocumentCapture.TimeFormat.None)
            {
                return dateStr + "-" + GetTimeString();
            }
            return dateStr;
        }

        /// <summary>
        /// 時刻を表す文字列を取得します。
        /// </summary>
        /// <returns>時刻を表す文字列。HHmmssの形式。</returns>
        private string GetTimeString()
        {
            // ToString never calls this for None, so every other value except the two separator
            // styles gives the compact HHmmss, e.g. 140709.
            switch(TimeFormat)
            {
                case DocumentCapture.TimeFormat.HH_MM_SS:
                    return dateTime.ToString("HH-mm-ss");
                case DocumentCapture.TimeFormat.HHdotMMdotSS:
                    return dateTime.ToString("HH.mm.ss");
            }
            return dateTime.ToString("HHmmss");
        }

        private string GetDateString()
        {
            // Each pattern gives eight digits, or ten characters with separators. An unrecognised
            // value falls back to year-month-day without separators.
            switch(dateFormat)
            {
                case DateFormat.YYYYMMDD:
                    return dateTime.ToString("yyyyMMdd");
                case DateFormat.YYYY_MM_DD:
                    return dateTime.ToString("yyyy-MM-dd");
                case DateFormat.DDMMYYYY:
                    return dateTime.ToString("ddMMyyyy");
                case DateFormat.DD_MM_YYYY:
                    return dateTime.ToString("dd-MM-yyyy");
                case DateFormat.MMDDYYYY:
                    return dateTime.ToString("MMddyyyy");
                case DateFormat.MM_DD_YYYY:
                    return dateTime.ToString("MM-dd-yyyy");
            }
            return dateTime.ToString("yyyyMMdd");
        }

        /// <summary>
        /// ディレクトリかどうかを取得します。
        /// </summary>
        /// <returns>ディレクトリならtrue、そうでなければfalse。</returns>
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
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory?1:0);
            document.SetValueAsInt(sectionName, "DateFormat", (int)dateFormat);
            document.SetValueAsInt(sectionName, "TimeFormat", (int)TimeFormat);
        }

        public void Load(IniDocument document, string sectionName)
        {
            // Any nonzero value counts as a folder, and a missing key reads as 0 and clears the
            // flag.
            this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;

            int val = document.GetValueAsInt(sectionName, "DateFormat", 0);
            // A number that is not a defined member of the enum leaves the current format
            // unchanged.
            if (Enum.IsDefined(typeof (DateFormat), val))
            {
                dateFormat = (DateFormat) val;

            }

            val = document.GetValueAsInt(sectionName, "TimeFormat", 0);
            if(Enum.IsDefined(typeof(TimeFormat), val))
            {
                timeFormat = (TimeFormat)val;
            }
        }

        public object Clone()
        {
            // The copy keeps the same stored time, flag and formats.
            return new DateTimeCharacterNamingItem(dateTime, isDirectory, dateFormat, timeFormat);
        }

        internal void UpdateTime()
        {
            this.dateTime = DateTime.Now;
        }
    }
}
