/*
 * Produces a zero-padded counter for file or folder names. The digit count fixes both the padding
 * width and the largest value, 10 to the digit count minus one. Save and Load keep the folder
 * flag, the current counter and the digit count in an INI section. Load then recomputes the
 * maximum and makes the loaded counter the new start number.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// カウンタ情報を文字列化する INamingSchemeItem の実装クラスです。
    /// </summary>
    public class CounterCharacterNamingItem : INamingSchemeItem, ICloneable
    {
        private int numberOfDigit = 3;
        private int counter;
        private int startNumber;
        private Guid typeId = new Guid("3245BA93-C27A-451B-98BF-DB2D13A6798F");
        private bool isDirectory;
        private int maxNumber = 0;

        public int NumberOfDigit => numberOfDigit;

        /// <summary>
        /// Values above Max wrap back to 1, and values below 1 are raised to 1. With three digits,
        /// setting 1000 gives 1 and setting 0 gives 1. The constructors and Load assign the field
        /// directly and skip this rule.
        /// </summary>
        public int Counter
        {
            get { return counter; }
            set
            {
                if (value > Max)
                {
                    counter = 1;
                }
                else
                {
                    counter = Math.Max(1, Math.Min(value, Max));
                }
            }
        }

        public int StartNumber => startNumber;

        public int Max => maxNumber;

        public CounterCharacterNamingItem()
        {
            SetMaxNumber();
            this.startNumber = 1;
            this.counter = 1;
        }

        private void SetMaxNumber()
        {
            // The default three digits give 999, and one digit gives 9.
            maxNumber = (int) Math.Pow(10, NumberOfDigit) - 1;
        }

        public CounterCharacterNamingItem(int numberOfDigit, int counter)
        {
            // The digit count is never below 1, so Max is at least 9.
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
        /// カウンタの文字列表現を取得します。
        /// </summary>
        /// <returns>カウンタの文字列表現。</returns>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Builds a custom format of numberOfDigit zeros, such as 000, so 7 becomes 007. A
            // counter with more digits is printed in full, not cut.
            for(int i = 0; i < numberOfDigit; i++)
            {
                builder.Append("0");
            }

            return counter.ToString(builder.ToString());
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
            document.SetValueAsInt(sectionName, "IsFolder", IsDirectory ? 1 : 0);
            document.SetValueAsInt(sectionName, "Counter", counter);
            document.SetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
        }

        public void Load(IniDocument document, string sectionName)
        {
            this.isDirectory = (document.GetValueAsInt(sectionName, "IsFolder", 0) == 0) ? false : true;
            counter = document.GetValueAsInt(sectionName, "Counter", counter);
            numberOfDigit = document.GetValueAsInt(sectionName, "NumberOfDigit", numberOfDigit);
            startNumber = counter;
            SetMaxNumber();
        }

        public object Clone()
        {
            return new CounterCharacterNamingItem(numberOfDigit, counter, isDirectory);
        }
    }
}
