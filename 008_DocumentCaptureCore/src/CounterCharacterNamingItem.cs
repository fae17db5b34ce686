/*
 * Produces a zero-padded running number as a name part, whose width is set by numberOfDigit and
 * whose largest value Max is ten to that power minus one. The Counter setter keeps values between
 * 1 and Max by wrapping anything above Max back to 1, while the constructors and Load assign the
 * field directly. Save and Load persist the counter and width, and Load recomputes Max and makes
 * the loaded counter the new StartNumber.
 */
using System;
using System.Text;

namespace DocumentCapture.Core
{
    /// <summary>
	/// This class indicates a counter that is used by CounterCharacterNamingItem.
	/// </summary>
	public class CounterCharacterNamingItem : INamingSchemeItem, ICloneable
	{
		private int counter;
		private int startNumber;
		/// <summary>
		/// The default width of 3 gives Max 999 in the parameterless constructor.
		/// </summary>
		private int numberOfDigit = 3;
		private bool isDirectory;

		/// <summary>
		/// Gets the number of digit of this instance.
		/// </summary>
		public int NumberOfDigit
		{
			get { return this.numberOfDigit; }
		}

		/// <summary>
		/// Gets or sets a counter value.
		/// </summary>
		public int Counter
		{
			get { return this.counter; }
			set
			{
				// With Max 999, setting 1000 wraps to 1, setting 0 or a negative value raises it
				// to 1, and setting 500 keeps 500.
				if (value > this.Max)
				{
					this.counter = 1;
				}
				else
				{
					this.counter = Math.Max(1, Math.Min(value, this.Max));
				}
			}
		}

		/// <summary>
		/// Gets the start counting number.
		/// </summary>
		public int StartNumber
		{
			get { return this.startNumber; }
		}

		/// <summary>
		/// Gets the largest counter value for the number of digit.
		/// </summary>
		public int Max
		{
			get { return this.maxNumber; }
		}

		private Guid typeId = new Guid("{3245ba93-c27a-451b-98bf-db2d13a6798f}");
        /// <summary>
        /// This field holds 0 only until a constructor calls SetMaxNumber; Max must not be read
        /// before that.
        /// </summary>
        private int maxNumber = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		public CounterCharacterNamingItem()
		{
			SetMaxNumber();
			this.startNumber = 1;
			this.counter = 1;
		}

		private void SetMaxNumber()
		{
			// Max is one less than ten to the width, so a width of 3 gives 999 and a width of 1
			// gives 9.
			maxNumber = (int)Math.Pow(10, NumberOfDigit) - 1;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="numberOfDigit">the number of digit of this instance.</param>
		/// <param name="counter">the counter value of this instance.</param>
		public CounterCharacterNamingItem(int numberOfDigit, int counter)
		{
			// The width is kept at 1 or more, while the counter is taken as given without the
			// setter's range rules and also becomes StartNumber.
			this.numberOfDigit = Math.Max(1, numberOfDigit);
			
			this.counter = counter;
			this.startNumber = counter;
			
			// Max is computed after the width is set, because SetMaxNumber reads NumberOfDigit.
			SetMaxNumber();
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="numberOfDigit">the number of digit of this instance.</param>
		/// <param name="counter">the counter value of this instance.</param>
		/// <param name="isDirectory">indicates this instance uses for directory name or not.</param>
		public CounterCharacterNamingItem(int numberOfDigit, int counter, bool isDirectory)
		{
			this.numberOfDigit = Math.Max(1, numberOfDigit);
			
			this.counter = counter;
			this.startNumber = counter;
			
			this.isDirectory = isDirectory;

			SetMaxNumber();
		}

		/// <summary>
		/// return name string of this instance.
		/// </summary>
		/// <returns></returns>
		override public string ToString()
		{
			// The format is one "0" per digit, so width 3 with counter 7 gives "007"; a counter
			// with more digits than the width prints them all, so 1234 gives "1234".
			StringBuilder format = new StringBuilder();
			for (int i = 0; i < this.numberOfDigit; i++)
			{
				format.Append("0");
			}

			return counter.ToString(format.ToString());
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
			document.SetValueAsInt(sectionName, "Counter", this.counter);
			document.SetValueAsInt(sectionName, "NumberOfDigit", this.numberOfDigit);
		}

		/// <summary>
		/// Load this instance from a document
		/// </summary>
		/// <param name="document">the file document.</param>
		/// <param name="sectionName">reading section name.</param>
		public void Load(IniDocument document, string sectionName)
		{
			this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;
			// Missing keys keep the current values; the stored width is taken as is, without the
			// lower limit of 1 that the constructors apply.
			this.counter = document.GetValueAsInt(sectionName, "Counter", this.counter);
			this.numberOfDigit = document.GetValueAsInt(sectionName, "NumberOfDigit", this.numberOfDigit);
			// StartNumber follows the loaded counter, and SetMaxNumber runs last so that Max
			// matches the loaded width.
			this.startNumber = counter;
			SetMaxNumber();
		}

		public object Clone()
		{
			// Going through the constructor makes the copy's StartNumber equal to the current
			// counter, not to this instance's StartNumber.
			return new CounterCharacterNamingItem(this.numberOfDigit, this.counter, this.isDirectory);
		}
	}
}
