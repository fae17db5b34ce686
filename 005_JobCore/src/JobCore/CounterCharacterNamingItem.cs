/*
 * Naming item that renders a counter zero-padded to a set number of digits. Its maximum is the
 * largest number that fits in those digits. Assigning a value above the maximum through Counter
 * wraps to 1, and values below 1 become 1. The digit count and the current counter are saved, and
 * on load the counter also becomes the start number.
 */
using System;
using System.Text;

namespace JobCore
{
    public class CounterCharacterNamingItem : INamingSchemeItem, ICloneable
    {

        public int NumberOfDigit
        {
            get
            {
                return numberOfDigit;
            }
        }

        /// <summary>
        /// Example with 3 digits (Max 999): setting 1000 gives 1, setting 0 or -5 gives 1, and
        /// setting 500 keeps 500.
        /// </summary>
        public int Counter
        {
            get { return counter; }
            set
            {
                if (value > Max)
                {
                    counter = 1;
                    return;
                }

                counter = Math.Max(1, Math.Min(value, Max));
            }
        }

        int startNumber;
        public int StartNumber
        {
            get
            {
                return startNumber;
            }
        }

        int counter;
        private int numberOfDigit = 3;
        private bool isDirectory = false;

        private Guid typeId = new Guid("3245BA93-C27A-451B-98BF-DB2D13A6798F");

        int maxNumber;
        public int Max
        {
            get
            {
                return maxNumber;
            }
        }
        
        public CounterCharacterNamingItem()
        {
            SetMaxNumber();
            startNumber = 1;
            counter = 1;
        }

        /// <summary>
        /// Must run after numberOfDigit is set, because it reads it: 3 digits give 10^3 - 1 = 999,
        /// and 1 digit gives 9.
        /// </summary>
        private void SetMaxNumber()
        {
            maxNumber = (int)Math.Pow(10, NumberOfDigit) - 1;
        }

        public CounterCharacterNamingItem(int numberOfDigit, int counter)
        {
            // A digit count below 1 becomes 1; the starting counter is stored as given, without
            // the range rule of the Counter setter.
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.counter = counter;
            this.startNumber = counter;
            SetMaxNumber();
        }
        public CounterCharacterNamingItem(int numberOfDigit, int counter, bool isDirectory)
        {
            this.numberOfDigit = Math.Max(1, numberOfDigit);
            this.counter = counter;
            this.startNumber = counter;
            this.isDirectory = isDirectory;
            SetMaxNumber();
        }

        /// <summary>
        /// Builds a format of numberOfDigit zeros, so 3 digits and counter 7 give 007; a number
        /// longer than the padding, such as 1234, is written in full.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < numberOfDigit; i++)
            {
                sb.Append("0");
            }

            return counter.ToString(sb.ToString());
        }

        #region INamingSchemeItem メンバ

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
            // The current counter is saved rather than StartNumber, so a reload resumes from where
            // counting stands.
            document.SetValueAsInt(sectionName, "Counter", counter);
            document.SetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
        }

        public void Load(IniDocument document, string sectionName)
        {
            isDirectory = document.GetValueAsInt(sectionName, "IsFolder", 0) == 0 ? false : true;

            // Missing keys keep the current values; Max is recomputed only after the digit count
            // has been read.
            counter = document.GetValueAsInt(sectionName, "Counter", counter);
            numberOfDigit = document.GetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
            startNumber = counter;
            SetMaxNumber();
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// The clone starts from the current counter, which also becomes its StartNumber.
        /// </summary>
        public object Clone()
        {
            return new CounterCharacterNamingItem(numberOfDigit, counter, isDirectory);
        }

        #endregion
    }
}
