/*
 * Formats a stored moment as a date, optionally followed by a hyphen and the time, for use as a
 * name part. The date layout comes from DateFormat, and when none is given it is picked from the
 * current thread's UI culture; TimeFormat.None leaves the time out. The moment is fixed when the
 * item is built unless UseCurrentTime is set, which makes every ToString read the clock, or
 * UpdateTime is called. Save and Load persist only the folder flag and the two formats, never the
 * moment itself.
 */
using System;
using System.Globalization;
using System.Threading;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DocumentCapture")]


namespace DocumentCapture.Core
{
#if SECOND_DATE_TIME_FORMAT // TwainDocumentScanner.cs holds the numbering stored in files
	/// <summary>
	/// Indicates DateFormat.
	/// </summary>
	public enum DateFormat
	{
		/// <summary>
		/// Save writes these values as integers and Load accepts only defined ones, so the numbers
		/// must stay the same for stored settings to load.
		/// </summary>
		YYYYMMDD	= 0,
		YYYY_MM_DD	= 1,
		DDMMYYYY	= 2,
		DD_MM_YYYY	= 3,
		MMDDYYYY	= 4,
		MM_DD_YYYY	= 5
	};
	public enum TimeFormat
	{
		/// <summary>
		/// With None, ToString returns only the date.
		/// </summary>
		None		= 0,
		HHMMSS		= 1,
		HH_MM_SS	= 2,
		HHdotMMdotSS= 3
	}
#endif

	/// <summary>
	/// This class indicates a naming item that is filled with a date and time.
	/// </summary>
	public class DateTimeCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		/// <summary>
		/// The moment that is formatted; it is set by the constructors, by UpdateTime, or by
		/// ToString when UseCurrentTime is true.
		/// </summary>
		private DateTime dateTime;
		private bool isDirectory;
		private TimeFormat	timeFormat = TimeFormat.None;
		private DateFormat	dateFormat = DateFormat.YYYYMMDD;
		
		public DateFormat DateFormat
		{
			get { return dateFormat; }
		}
		public TimeFormat TimeFormat
		{
			get { return timeFormat; }
		}
		
		private Guid typeId = new Guid("{9be18bdd-6a20-4d8f-ab58-54c3e136ed21}");

		/// <summary>
		/// Every constructor sets this to false, Save does not write it, and Clone does not carry
		/// it over.
		/// </summary>
		internal bool UseCurrentTime { get;  set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dateTime">the date time used by this instance.</param>
		public DateTimeCharacterNamingItem(DateTime dateTime)
		{
			this.dateTime = dateTime;
			// Constructors that take no time format leave timeFormat at None, so only the date is
			// printed.
			this.dateFormat = GetDefaultDateFormat();

			UseCurrentTime = false;
		}
        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dateTime">the date time used by this instance.</param>
        /// <param name="format">Date Format</param>
		public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format)
		{
			this.dateTime = dateTime;
			this.dateFormat = format;
			this.timeFormat = TimeFormat.None;		

            UseCurrentTime = false;
		}
        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dateTime">the date time used by this instance.</param>
        /// <param name="format">Date Format</param>
        /// <param name="timeFormat">Time Format</param>
		public DateTimeCharacterNamingItem(DateTime dateTime, DateFormat format, TimeFormat timeFormat)
		{
			this.dateTime = dateTime;
			this.dateFormat = format;
			this.timeFormat = timeFormat;

            UseCurrentTime = false;
        }

        /// <summary>
		/// Constructor
		/// </summary>
		public DateTimeCharacterNamingItem()
		{
			// The current time is taken once here and does not advance unless UseCurrentTime or
			// UpdateTime refreshes it.
			this.dateTime = DateTime.Now;
			this.dateFormat = GetDefaultDateFormat();

            UseCurrentTime = false;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dateTime">the date time used by this instance.</param>
		/// <param name="isDirectory">indicates the item of naming scheme is directory or file.</param>
		public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory)
		{
			this.dateTime = dateTime;
			this.dateFormat = GetDefaultDateFormat();
			this.isDirectory = isDirectory;

            UseCurrentTime = false;
        }
		
		public static DateFormat GetDefaultDateFormat()
		{
			// The choice reads the calling thread's UI culture, not its formatting culture:
			// Japanese, Korean and any Chinese culture get year first, the culture with LCID
			// 0x0409 gets month first, and every other culture gets day first.
			CultureInfo cultureInfo = Thread.CurrentThread.CurrentUICulture;
			if (cultureInfo.ThreeLetterISOLanguageName == "jpn" ||
				cultureInfo.ThreeLetterISOLanguageName == "kor" ||
				cultureInfo.TwoLetterISOLanguageName == "zh")
			{
				return DateFormat.YYYYMMDD;
			}
			else if (cultureInfo.LCID == 0x0409)
			{
				return DateFormat.MMDDYYYY;
			}
			return DateFormat.DDMMYYYY;
		}

        /// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dateTime">the date time used by this instance.</param>
		/// <param name="isDirectory">indicates the item of naming scheme is directory or file.</param>
		/// <param name="dateFormat">the date format for formatting.</param>
		public DateTimeCharacterNamingItem(DateTime dateTime, bool isDirectory, DateFormat dateFormat, TimeFormat timeFormat)
		{
			this.dateTime = dateTime;
			this.isDirectory = isDirectory;
			this.dateFormat = dateFormat;
			this.timeFormat = timeFormat;

            UseCurrentTime = false;
        }

		/// <summary>
		/// return name string of this instance.
		/// </summary>
		/// <returns></returns>
		override public string ToString()
		{
			if (UseCurrentTime)
			{
				// The refreshed moment is stored in the field, so later calls to ToString or Clone
				// see this time.
				dateTime = DateTime.Now;
			}

			string dateString = GetDateString();

			// The date and time are joined with "-", so YYYY_MM_DD with HH_MM_SS gives the form
			// "yyyy-MM-dd-HH-mm-ss".
			if (this.TimeFormat != TimeFormat.None)
			{
				return dateString + "-" + GetTimeString();
			}

			return dateString;
		}

		private string GetTimeString()
		{
			switch (this.TimeFormat)
			{
				case TimeFormat.HHMMSS:
					// "HH" is the 24-hour clock, so 14:05:09 gives "140509", "14-05-09" or
					// "14.05.09" depending on the format.
					return this.dateTime.ToString("HHmmss");
				case TimeFormat.HH_MM_SS:
					return this.dateTime.ToString("HH-mm-ss");
				case TimeFormat.HHdotMMdotSS:
					return this.dateTime.ToString("HH.mm.ss");
			}
			// None never reaches this method because ToString checks for it first, so this line
			// only serves values cast into the enum that are not defined, and it prints them like
			// HHMMSS.
			return dateTime.ToString("HHmmss");
		}

		private string GetDateString()
		{
			switch(this.dateFormat)
			{
				case DateFormat.YYYYMMDD:
					return this.dateTime.ToString("yyyyMMdd");
				case DateFormat.YYYY_MM_DD:
					return this.dateTime.ToString("yyyy-MM-dd");
				case DateFormat.DDMMYYYY:
					return this.dateTime.ToString("ddMMyyyy");
				case DateFormat.DD_MM_YYYY:
					return this.dateTime.ToString("dd-MM-yyyy");
				case DateFormat.MMDDYYYY:
					return this.dateTime.ToString("MMddyyyy");
				case DateFormat.MM_DD_YYYY:
					return this.dateTime.ToString("MM-dd-yyyy");
				default:
					// Values cast into the enum that are not defined print like YYYYMMDD.
					return this.dateTime.ToString("yyyyMMdd");
			}
		}

		/// <summary>
		/// Gets whether this code uses for directory generation or file name generation.
		/// </summary>
		public bool IsDirectory
		{
			get { return this.isDirectory; }
		}

		/// <summary>
		/// Gets a type of this instance.
		/// </summary>
		public Guid TypeId
		{
			get { return this.typeId; }
		}

		/// <summary>
		/// Save this instance to a document
		/// </summary>
		/// <param name="document">the file document.</param>
		/// <param name="sectionName">writing section name.</param>
		public void Save(IniDocument document, string sectionName)
		{
			document.SetValueAsString(sectionName, "TypeId", TypeId.ToString());
			document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
			// The formats are written as their integer values; the moment itself is not saved, so
			// a loaded item keeps the time it was built with.
			document.SetValueAsInt(sectionName, "DateFormat", (int)this.dateFormat);
			document.SetValueAsInt(sectionName, "TimeFormat", (int)this.TimeFormat);
		}

		/// <summary>
		/// Load this instance from a document
		/// </summary>
		/// <param name="document">the file document.</param>
		/// <param name="sectionName">reading section name.</param>
		public void Load(IniDocument document, string sectionName)
		{
			this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;

			// A missing key reads as 0, which is YYYYMMDD for the date and None for the time; a
			// stored number that is not defined, such as 9, leaves the current format unchanged.
			int format = document.GetValueAsInt(sectionName, "DateFormat", 0);
			if (Enum.IsDefined(typeof(DateFormat), format))
			{
				this.dateFormat = (DateFormat)format;
			}
			format = document.GetValueAsInt(sectionName, "TimeFormat", 0);
			if (Enum.IsDefined(typeof(TimeFormat), format))
			{
				this.timeFormat = (TimeFormat)format;
			}
		}

		public object Clone()
		{
			// The copy keeps the same moment and formats, but its UseCurrentTime starts as false.
			return new DateTimeCharacterNamingItem(dateTime, isDirectory, dateFormat, timeFormat);
		}

		internal void UpdateTime()
		{
			dateTime = DateTime.Now;
		}		
	}
}
