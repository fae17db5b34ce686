/*
 * Keeps an INI file in memory as a map from section name to a map of key/value strings. Load or
 * CreateFromString fill it, and Save or ToString write it back out. Both loaders share one parser
 * that clears the data first and walks the text line by line, carrying the current section name
 * from one line to the next. The typed getters parse the stored string with the invariant culture
 * and return the caller's default for a missing key or an unparsable value. The setters create the
 * section on demand and store values as invariant text. Comments and blank lines are not kept, so
 * saved output holds only headers and key=value lines.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace DocumentCapture
{
    /// <summary>
    /// iniファイルを取り扱うクラスです。
    /// </summary>
    public class IniDocument
    {
        /// <summary>
        /// Section that receives key lines appearing before any [section] header; Save writes it
        /// out as [-].
        /// </summary>
        public const string RootSectionKey = "-";

        /// <summary>
        /// The outer map uses the default string comparer and the inner maps use
        /// StringComparer.Ordinal, so section and key lookups are both case-sensitive. A section
        /// exists only once a value has been stored in it.
        /// </summary>
        private Dictionary<string, Dictionary<string, string>> iniData =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>
        /// 該当のセクションのKeyを列挙する。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <returns>Key列挙</returns>
        public  IEnumerable<string> GetSectionKeys(string sectionName)
        {
            // Runs as an iterator, so nothing happens until it is enumerated. An unknown section
            // yields no keys, and changing that section's keys during enumeration makes the
            // dictionary throw.
            if( iniData.ContainsKey(sectionName) ){
                foreach (string key in iniData[sectionName].Keys){
                    yield return key;
                }
            }
        }

        /// <summary>
        /// ファイル名よりiniDocumentを作成します。
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void Load(string fileName)
        {
            // A missing file returns before the parser runs, so data from an earlier load is kept
            // rather than cleared.
            if (!File.Exists(fileName))
            {
                return;
            }
            // Byte order mark detection lets files written by Save in UTF-16 read back correctly;
            // files without a mark are read in the system default code page.
            using (StreamReader sr = new StreamReader(fileName, Encoding.Default, true))
            {
                Load(sr);
            }
        }

        /// <summary>
        /// 文字列よりiniDocumentを作成します。
        /// </summary>
        /// <param name="data">文字列</param>
        public void CreateFromString(string data)
        {
            using (var sr = new StringReader(data))
            {
                Load(sr);
            }    
        }

        /// <summary>
        /// 読み込みを行うローカルメソッド。
        /// </summary>
        /// <param name="sr">TextReader</param>
        private void Load(TextReader sr )
        {
            // Each load replaces everything, including values set since the previous load.
            iniData.Clear();

            string sectionName = RootSectionKey;
            string line = sr.ReadLine();

            while (line != null)
            {
                // Empty lines must be skipped because ParseString reads line[0]; whitespace-only
                // lines get through and are dropped in AddSectionValue, since they have no '='.
                if (line.Length > 0)
                {
                    sectionName = ParseString(sectionName, line);
                }
                line = sr.ReadLine();
            }
        }

        /// <summary>
        /// 文字列を解析して格納する。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="line">行</param>
        /// <returns>セクション名</returns>
        private string ParseString(string sectionName, string line)
        {
            // Only the first character is checked, so a line starting with a space before '[' or
            // ';' is treated as a key line.
            switch (line[0])
            {
                case '[':
                    int indexParen = line.IndexOf(']');
                    // For "[]" the bracket is at index 1 and the name becomes empty, which
                    // AddSectionValue treats as no section, so the keys below it are dropped until
                    // the next header. A '[' line with no ']' keeps the previous section.
                    if (indexParen > 0)
                    {
                        sectionName = line.Substring(1, indexParen - 1);
                        sectionName = sectionName.Trim();
                    }
                    break;
                case ';':
                    break;
                default:
                    AddSectionValue(sectionName, line);
                    break;
            }

            return sectionName;
        }

        /// <summary>
        /// セクション名にバリューを追加する
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="line">行</param>
        private void AddSectionValue(string sectionName, string line)
        {
            string valueStr;
            string valueKey;

            if (!string.IsNullOrEmpty(sectionName))
            {
                // The '=' must come after the first character, so "=x" and lines without '=' are
                // ignored. Only the first '=' splits the line, so "a=b=c" stores key a with value
                // b=c.
                int index = line.IndexOf('=');
                if (index > 0)
                {
                    valueKey = line.Substring(0, index);
                    valueStr = line.Substring(index + 1, line.Length - index - 1);
                    valueKey = valueKey.Trim();
                    valueStr = valueStr.Trim();
                    // Keys whose value is empty after trimming are not stored, so "Key=" leaves
                    // any earlier value and a later getter returns its default. A repeated key
                    // keeps the last value.
                    if (!string.IsNullOrEmpty(valueKey) && !string.IsNullOrEmpty(valueStr))
                    {
                        if (!iniData.ContainsKey(sectionName))
                        {
                            iniData[sectionName] = new Dictionary<string, string>(StringComparer.Ordinal);
                        }
                        iniData[sectionName][valueKey] = valueStr;
                    }
                }
            }
        }        

        /// <summary>
        /// 第二引数として与えられたキーが第一引数として与えられたセクションになかったら、<br/>
        /// defaultValue が返されます。キーがある場合は、セクションの指定されたキーの値が返されます。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="defaultValue">デフォルト設定</param>
        /// <returns>値</returns>
        public uint GetValueAsUint(string sectionName, string valueKey, uint defaultValue)
        {
            // FormatException and OverflowException both give the default, so "-1" and
            // "5000000000" each return defaultValue.
            if (iniData.ContainsKey(sectionName))
            {
                if (iniData[sectionName].ContainsKey(valueKey))
                {
                    try
                    {
                        return UInt32.Parse(iniData[sectionName][valueKey], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        return defaultValue;
                    }
                    catch (OverflowException)
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 第二引数として与えられたキーが第一引数として与えられたセクションになかったら、<br/>
        /// defaultValue が返されます。キーがある場合は、セクションの指定されたキーの値が返されます。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="defaultValue">デフォルト設定</param>
        /// <returns>値</returns>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue)
        {
            // Int32.Parse with the invariant culture accepts surrounding spaces and a leading sign
            // but not a decimal point, so "1.0" returns defaultValue.
            if (iniData.ContainsKey(sectionName))
            {
                if (iniData[sectionName].ContainsKey(valueKey))
                {
                    try
                    {
                        return Int32.Parse(iniData[sectionName][valueKey], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        return defaultValue;
                    }
                    catch (OverflowException)
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 第二引数として与えられたキーが第一引数として与えられたセクションになかったら、<br/>
        /// defaultValue が返されます。キーがある場合は、セクションの指定されたキーの値が返されます。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="defaultValue">デフォルト設定</param>
        /// <returns>値</returns>
        public double GetValueAsDouble(string sectionName, string valueKey, double defaultValue)
        {
            if (iniData.ContainsKey(sectionName))
            {
                if (iniData[sectionName].ContainsKey(valueKey))
                {
                    try
                    {
                        // The invariant culture means '.' is the decimal separator whatever the
                        // machine's locale.
                        return double.Parse(iniData[sectionName][valueKey], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch (FormatException)
                    {
                        return defaultValue;
                    }
                    catch (OverflowException)
                    {
                        return defaultValue;
                    }
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 第二引数として与えられたキーが第一引数として与えられたセクションになかったら、<br/>
        /// defaultValue が返されます。キーがある場合は、セクションの指定されたキーの値が返されます。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="defaultValue">デフォルト設定</param>
        /// <returns>値</returns>
        public string GetValueAsString(string sectionName, string valueKey, string defaultValue)
        {
            if (iniData.ContainsKey(sectionName))
            {
                if (iniData[sectionName].ContainsKey(valueKey))
                {
                    // Returns the stored text unparsed; values that came from a loaded file are
                    // already trimmed and never empty.
                    return iniData[sectionName][valueKey];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// 第二引数として与えられたキーに第一引数として与えられたセクションがなかったらそれを作ってから、<br/>
        /// 指定されたキーに指定された値を設定します。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="value">値</param>
        public void SetValueAsInt(string sectionName, string valueKey, int value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>(StringComparer.Ordinal);
            }
            // Written with the invariant culture so the typed getters read it back the same way on
            // any locale.
            iniData[sectionName][valueKey] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }       

        /// <summary>
        /// 第二引数として与えられたキーに第一引数として与えられたセクションがなかったらそれを作ってから、<br/>
        /// 指定されたキーに指定された値を設定します。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="value">値</param>
        public void SetValueAsDouble(string sectionName, string valueKey, double value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>(StringComparer.Ordinal);
            }
            iniData[sectionName][valueKey] = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }      

        /// <summary>
        /// 第二引数として与えられたキーに第一引数として与えられたセクションがなかったらそれを作ってから、<br/>
        /// 指定されたキーに指定された値を設定します。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        /// <param name="valueKey">キー名</param>
        /// <param name="value">値</param>
        public void SetValueAsString(string sectionName, string valueKey, string value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>(StringComparer.Ordinal);
            }
            // The value is stored as given, even null or empty; Save then writes a bare "key="
            // line, which a later Load drops.
            iniData[sectionName][valueKey] = value;
        }

        /// <summary>
        /// 指定したファイル名で保存する
        /// </summary>
        /// <param name="fileName">ファイル名</param>
        public void Save(string fileName)
        {
            // IOException is passed on to the caller, as are other exceptions such as
            // UnauthorizedAccessException.
            try
            {
                // The folder is created only for a new file; an existing file is overwritten in
                // place.
                if (!File.Exists(fileName))
                {
                    string directoryName = Path.GetDirectoryName(fileName);
                    if (!string.IsNullOrEmpty(directoryName))
                    {
                        Directory.CreateDirectory(directoryName);
                    }
                }

                // Writes UTF-16 with a byte order mark, which Load detects. Sections and keys come
                // out in the dictionaries' enumeration order.
                using (StreamWriter sw = new StreamWriter(fileName, false, Encoding.Unicode))
                {
                    foreach (string sName in iniData.Keys)
                    {
                        sw.WriteLine("[" + sName + "]");
                        foreach (string vKey in iniData[sName].Keys)
                        {
                            sw.WriteLine(vKey + "=" + iniData[sName][vKey]);
                        }
                    }
                }
            }
            catch (IOException)
            {
                throw;
            }
        }

        /// <summary>
        /// iniファイルの形式にして表示する
        /// </summary>
        /// <returns>形式にした文字列</returns>
        public override string ToString()
        {
            // Same layout as Save but built with Environment.NewLine, so
            // CreateFromString(ToString()) rebuilds the same sections and keys, apart from empty
            // values.
            StringBuilder iniString = new StringBuilder();

            foreach (string sName in iniData.Keys)
            {
                iniString.Append("[" + sName + "]" + Environment.NewLine);
                foreach (string vKey in iniData[sName].Keys)
                {
                    iniString.Append(vKey + "=" + iniData[sName][vKey] + Environment.NewLine);
                }
            }

            return iniString.ToString();
        }

        /// <summary>
        /// True only for sections holding at least one value, since sections are created only when
        /// a value is added.
        /// </summary>
        internal bool HasSection(string sectionName)
        {
            return iniData.ContainsKey(sectionName);
        }

        /// <summary>
        /// セクションを削除する。
        /// </summary>
        /// <param name="sectionName">セクション名</param>
        public void DeleteSection(string sectionName)
        {
            // Deleting an absent section does nothing.
            if(HasSection(sectionName))
            {
                this.iniData.Remove(sectionName);
            }
        }
    }
}
