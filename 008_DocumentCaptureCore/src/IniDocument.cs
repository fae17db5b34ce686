/*
 * Keeps INI-style settings in memory as a map from section name to key to value text, filled from
 * a file or a string and written back as UTF-16 text. Load and CreateFromString both feed one line
 * parser, which carries the current section from line to line and adds key=value pairs under it.
 * Pairs that come before any header go under RootSectionKey. The typed getters parse with the
 * invariant culture and fall back to the caller's default, and the setters create sections on
 * demand, so callers load, change values and save the whole document back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace DocumentCapture.Core
{
    public class IniDocument
    {
        /// <summary>
        /// Section for pairs that appear before any [header]. Save writes it as "[-]", so on reload
        /// those pairs return under the same name.
        /// </summary>
        public const string RootSectionKey = "-";
        /// <summary>
        /// Section name to key to raw value text. This is the only state, and every reader, setter
        /// and serializer below shares it.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> iniData = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// This is an iterator, so the lookup runs only when the result is enumerated. A missing
        /// section yields nothing, and changing that section during enumeration makes the
        /// dictionary enumerator throw.
        /// </summary>
        public IEnumerable<string> GetSectionKeys(string sectionName)
        {
            if (iniData.ContainsKey(sectionName))
            {
                Dictionary<string, string>.KeyCollection keys = iniData[sectionName].Keys;
                foreach (var key in keys)
                {
                    yield return key;
                }
            }
        }
        /// <summary>
        /// A missing file returns at once and leaves the current data untouched; only the reader
        /// overload clears the data.
        /// </summary>
        public void Load(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return;
            }
            // Reads with the system ANSI code page unless a byte order mark says otherwise, so
            // UTF-16 files written by Save are recognised by their BOM.
            using (StreamReader sr = new StreamReader(fileName, System.Text.Encoding.Default, true))
            {
                Load(sr);
            }
        }

        public void CreateFromString(string data)
        {
            using (TextReader sr = new StringReader(data))
            {
                Load(sr);
            }
        }

        /// <summary>
        /// Clears every section first, so a load replaces the data rather than merging into it. The
        /// section name passes through ParseString, which changes it only on a header line.
        /// </summary>
        private void Load(TextReader sr)
        {
            iniData.Clear();

            string sectionName = RootSectionKey;

            string line = sr.ReadLine();
            while (line != null)
            {
                if (line.Length > 0) // 空白行は無視する
                {
                    sectionName = ParseString(sectionName, line);
                }
                line = sr.ReadLine();
            }
        }

        /// <summary>
        /// Only the first character decides the case, so a '[' or ';' after leading spaces is
        /// treated as a key=value line. For "[ Scan ]" the ']' is at index 7, which gives "Scan"
        /// after the trim. "[]" gives an empty name, and AddSectionValue drops pairs under it until
        /// the next header. A '[' line without ']' keeps the previous section.
        /// </summary>
        private string ParseString(string sectionName, string line)
        {
            switch (line[0])
            {
                case '[':
                    int i = line.IndexOf(']');
                    if (i > 0)
                    {
                        sectionName = line.Substring(1, i - 1);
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
        /// Splits on the first '=', so "Path=a=b" gives key "Path" and value "a=b". A line with no
        /// '=' or starting with '=' is dropped, and so is a pair whose trimmed key or value is
        /// empty, so "Name=" never gets in and later reads return the default. A repeated key
        /// overwrites the earlier value.
        /// </summary>
        private void AddSectionValue(string sectionName, string line)
        {
            string value = string.Empty;
            string key = string.Empty;
            if (!String.IsNullOrEmpty(sectionName))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                {
                    key = line.Substring(0, i);
                    value = line.Substring(i + 1, line.Length - i - 1);

                    key = key.Trim();
                    value = value.Trim();

                    if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(value))
                    {
                        if (!iniData.ContainsKey(sectionName))
                        {
                            iniData[sectionName] = new Dictionary<string, string>();
                        }
                        iniData[sectionName][key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// A missing section or key, text that is not a number, and an out-of-range number all give
        /// defaultValue; "-1" overflows uint and so returns the default.
        /// </summary>
        public uint GetValueAsUint(string sectionName, string valueKey, uint defaultValue)
        {
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    return uint.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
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
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A decimal such as "1.5" raises FormatException and gives the default, so a value written
        /// by SetValueAsDouble can't be read back as an int.
        /// </summary>
        public int GetValueAsInt(string sectionName, string valueKey, int defaultValue)
        {
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    return int.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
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
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same on any machine locale and matches how
        /// SetValueAsDouble writes it.
        /// </summary>
        public double GetValueAsDouble(string sectionName, string valueKey, double defaultValue)
        {
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                try
                {
                    return double.Parse(iniData[sectionName][valueKey], CultureInfo.InvariantCulture);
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
            else
            {
                return defaultValue;
            }
        }

        public string GetValueAsString(string sectionName, string valueKey, string defaultValue)
        {
            if (iniData.ContainsKey(sectionName) && iniData[sectionName].ContainsKey(valueKey))
            {
                return iniData[sectionName][valueKey];
            }
            else
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// The setters create the section on first use, overwrite any existing key and write
        /// numbers in the invariant culture so the getters can parse them back.
        /// </summary>
        public void SetValueAsInt(string sectionName, string valueKey, int value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }
            iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        public void SetValueAsDouble(string sectionName, string valueKey, double value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }
            iniData[sectionName][valueKey] = value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The value is stored as given. An empty string is saved as "key=" and is therefore
        /// dropped on the next load.
        /// </summary>
        public void SetValueAsString(string sectionName, string valueKey, string value)
        {
            if (!iniData.ContainsKey(sectionName))
            {
                iniData[sectionName] = new Dictionary<string, string>();
            }
            iniData[sectionName][valueKey] = value;
        }

        /// <summary>
        /// Creates the directory only when the file doesn't exist yet, then overwrites the whole
        /// file. Every section gets a header, including RootSectionKey, in dictionary enumeration
        /// order. An IOException ends the write and is passed on to the caller.
        /// </summary>
        public void Save(string fileName)
        {
            try
            {
                if (!File.Exists(fileName))
                {
                    string directory = Path.GetDirectoryName(fileName);
                    if (!string.IsNullOrEmpty(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                }

                using (StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.Unicode))
                {
                    foreach (var section in iniData.Keys)
                    {
                        sw.WriteLine("[" + section + "]");
                        foreach (var key in iniData[section].Keys)
                        {
                            sw.WriteLine(key + "=" + iniData[section][key]);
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
        /// Same layout as Save, with the environment newline after each line, so CreateFromString
        /// can rebuild the document from the result.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var section in iniData.Keys)
            {
                sb.Append("[" + section + "]" + System.Environment.NewLine);
                foreach (var key in iniData[section].Keys)
                {
                    sb.Append(key + "=" + iniData[section][key] + System.Environment.NewLine);
                }
            }
            return sb.ToString();
        }

        internal bool HasSection(string sectionName)
        {
            return iniData.ContainsKey(sectionName);
        }
        /// <summary>
        /// Removing a section that isn't there does nothing.
        /// </summary>
        public void DeleteSection(string sectionName)
        {
            if (HasSection(sectionName))
            {
                iniData.Remove(sectionName);
            }
        }
    }
}
