/*
 * Static helpers for the project tool. They convert hex text, make temporary file names in one
 * folder under the system temp path, measure and cut text in bytes of the system ANSI code page,
 * and look up localized strings in .def INI files. Others expand short paths to long ones, build
 * registry key names, and swap special-folder prefixes for placeholders such as %DOCUMENTS% and
 * back. PathToEnvironmentVariable first runs GetLongPath so prefixes are compared against full
 * folder names, and EnvironmentVariableToPath expands the placeholders again. tempCounter and
 * tempPath are process-wide state used only by GetTempFileName.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Globalization;
using System.Text;
namespace DocumentCapture.Core
{
    public static class ProjectUtility
    {
        /// <summary>
        /// Tolerance used by IsAlmostGreater, so an area up to 0.1 smaller than the paper in each
        /// dimension still counts as large enough.
        /// </summary>
        private const float Epsilon = 0.1f;
        /// <summary>ロングファイル名のテンポラリファイル作成ための一時カウンタ</summary>
        static int tempCounter = 0;
        /// <summary>ロングファイル名のテンポラリファイル作成ための一時フォルダパス</summary>
        static string tempPath = null;
        // project tool depend function
        public static int ReadHex(string value)
        {
            // Strings of three characters or fewer give 0, and the length is checked before
            // trimming. Longer strings are trimmed and parsed in base 16, which accepts a 0x
            // prefix, so "0x00FF" gives 255, matching CreateHexString's output; invalid digits
            // throw FormatException.
            if (value.Length > 3)
            {
                value = value.Trim();
                return System.Convert.ToInt32(value, 16);
            }
            return 0;
        }

        /// <summary>
        /// Formats the value as 0x plus at least four upper-case hex digits, e.g. 255 gives 0x00FF;
        /// negative values give eight digits in two's complement.
        /// </summary>
        public static string CreateHexString(int value)
        {
            String tmp = String.Empty;
            tmp = value.ToString("X4");
            return "0x" + tmp;
        }

        /// <summary>
        /// Creates the folder once and caches its path for the rest of the process. It then returns
        /// the first tempN.tmp name that does not exist, counting up from the last number. The file
        /// is not created here, so the counter moves on only after a returned name exists on disk.
        /// </summary>
        public static string GetTempFileName()
        {
            if (null == tempPath)
            {
                tempPath = Path.Combine(Path.GetTempPath(),"RaltaRex" );
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
            }
            String tmpFile = Path.Combine(tempPath, "temp" + tempCounter.ToString() + ".tmp");
            while (File.Exists(tmpFile))
            {
                ++tempCounter;
                tmpFile = Path.Combine(tempPath, "temp" + tempCounter.ToString() + ".tmp");
            }
          return tmpFile;
        }

        /// <summary>
        /// Counts bytes in the system ANSI code page, where a double-byte character counts two.
        /// Null or empty text passes for any limit of 0 or more.
        /// </summary>
        public static bool IsValidLengthStringInBytes(string text, int maxLengthInBytes)
        {
            if (string.IsNullOrEmpty(text))
            {
                return maxLengthInBytes >= 0;
            } 
            return Encoding.Default.GetByteCount(text) <= maxLengthInBytes;
        }

        /// <summary>
        /// Appends one character at a time while the running byte count stays within the limit, so
        /// a character that would cross the limit is dropped whole. E.g. limit 5 with a two-byte
        /// character followed by four one-byte characters keeps the two-byte one plus three. Each
        /// UTF-16 unit is encoded on its own.
        /// </summary>
        public static string SubStringWithByteLength(string text, int maxLenInBytes)
        {
            int byteLen = 0;
            StringBuilder stb = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char wk = text[i];
                byte[] bytes = Encoding.Default.GetBytes(new char[] { wk });
                if (bytes.Length + byteLen > maxLenInBytes)
                {
                    break;
                }
                stb.Append(wk);
                byteLen += bytes.Length;
            }

            return stb.ToString();
        }
        /// <summary>
        /// Looks up keyName in the String section of the file chosen by GetStringFileName and then
        /// in the - section. A missing file or key gives an empty string.
        /// </summary>
        public static string LoadString(string baseDir, string name, string keyName)
        {
            string fullname = GetStringFileName(baseDir, name);
            if (File.Exists(fullname))
            {
                IniDocument inifile = new IniDocument();
                inifile.Load(fullname);
                string value = inifile.GetValueAsString("String", keyName,string.Empty);
                if (string.IsNullOrEmpty(value))
                {
                    value = inifile.GetValueAsString("-", keyName, string.Empty);
                }
                return value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Replaces sz1 only when sz2 is at least as large in both dimensions, e.g. 8x11 becomes
        /// 8.5x14 but stays 8x11 against 9x10.
        /// </summary>
        public static void ReplaceIfLarge(ref DcSizeF sz1, DcSizeF sz2)
        {
            if (sz1.Width <= sz2.Width && sz1.Height <= sz2.Height)
            {
                sz1 = sz2;
            }
        }

        /// <summary>Judge whether given area size is enough big to contain the <see cref="DcRectangleF">paper area</see>. </summary>
        /// <param name="szArea">current area size.</param>
        /// <param name="paperArea">paper area rectangle, offset is ignored.</param>
        /// <returns>true if SizeArea size is greater than paper size.</returns>
        public static bool IsAlmostGreater(DcSizeF szArea, DcRectangleF paperArea)
        {
            // E.g. an area of 8.2 by 11.6 fits A4 (8.27 by 11.69), since 8.3 >= 8.27 and 11.7 >=
            // 11.69.
            return (szArea.Width + Epsilon) >= paperArea.Width && (szArea.Height + Epsilon) >= paperArea.Height;
        }

        /// <summary>get the long file path from the short file path</summary>
        /// <param name="path"> short path </param>
        /// <returns> long path </returns>
        public static string GetLongPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            // A path that is not an existing file or folder is rebuilt by expanding its directory
            // recursively and adding the file name back. A path with no directory part, or one
            // that Path rejects with ArgumentException, comes back unchanged.
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                try
                {
                    string dir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(dir))
                    {
                        return path;
                    }
                    return Path.Combine(GetLongPath(dir), Path.GetFileName(path));
                }
                catch (ArgumentException)
                {
                    return path;
                }
            }
            else
            {
                // drive letter
                string root = Path.GetPathRoot(path);
                // For an existing file or folder, each part after the root is matched in its parent folder
                // with GetFileSystemInfos, whose FullName gives the long form, e.g.
                // C:\PROGRA~1\a.txt becomes C:\Program Files\a.txt. If a part matches no entry or
                // several, the input is returned unchanged.
                string[] ContainPath = path.Substring(root.Length).Split(Path.DirectorySeparatorChar);

                string tmppath = root;

                foreach (string name in ContainPath)
                {
                    DirectoryInfo currentDir = new DirectoryInfo(tmppath);

                    FileSystemInfo[] current = currentDir.GetFileSystemInfos(name);

                    if (1 == current.Length)
                        tmppath = current[0].FullName;
                    else
                    {
                        return path;
                    }
                }
                return tmppath;
            }
        }
        #region Registry
        /// <summary>
        /// The model ID is written as four upper-case hex digits and the project ID as four decimal
        /// digits. Stream 0 gets no suffix, and other streams add a dot and two digits, e.g. model
        /// 0x1A2, project 7 and stream 1 end in Model01A2\CustomProject0007.01.
        /// </summary>
        public static string MakeSaveRegistryName(int modelId, int projectId, int streamNumber)
        {
            if (streamNumber == 0)
            {
                return @"Software\Mivolix\Document Capture\Model" + modelId.ToString("X4") +
                       @"\CustomProject" + projectId.ToString("D4");
            }
            else
            {
                return @"Software\Mivolix\Document Capture\Model" + modelId.ToString("X4") +
                       @"\CustomProject" + projectId.ToString("D4") +
                       "." + streamNumber.ToString("D2");
            }
        }
        #region private method
        /// <summary>
        /// Picks the first existing file under baseDir\name: first String_ plus the UI culture's
        /// IETF tag with underscores (e.g. String_ja_JP.def), then the two-letter language
        /// (String_ja.def). Otherwise it returns String.def, even when that file does not exist.
        /// </summary>
        private static string GetStringFileName(string baseDir, string name)
        {
            string fullname = baseDir + @"\" + name;
            CultureInfo currentCI = Thread.CurrentThread.CurrentUICulture;
            string currentIUILangeName = currentCI.IetfLanguageTag;
            currentIUILangeName = currentIUILangeName.Replace('-', '_');
            string langname = fullname + Path.DirectorySeparatorChar + "String_" + currentIUILangeName + ".def";
            if (!File.Exists(langname))
            {
                langname = fullname + Path.DirectorySeparatorChar + "String_" + currentCI.TwoLetterISOLanguageName + ".def";
                if (!File.Exists(langname))
                {
                    langname = fullname + Path.DirectorySeparatorChar + "String.def";
                }
            }
            return langname;
        }
        #endregion

        /// <param name="path">project path</param>
        /// <param name="specialFolder">specialFolder path</param>
        /// <param name="environmentaValiable">environmental variable $(TEMP)</param>
        private static string ReplacePathWithEnvironmentVariable(string path, Environment.SpecialFolder specialFolder,
                                                                                string environmentaValiable)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }
            string personalDir = Environment.GetFolderPath(specialFolder);
            if (string.IsNullOrEmpty(personalDir))
            {
                return path;
            }
            if (path.StartsWith(personalDir, StringComparison.OrdinalIgnoreCase))
            {
                path = environmentaValiable + path.Substring(personalDir.Length);
            }
            return path;
        }

        /// <summary>
        /// Pictures is tried before Documents, so a Pictures folder inside Documents gets
        /// %PICTURES%. Once a prefix has been replaced, the later folders no longer match the path.
        /// </summary>
        public static string PathToEnvironmentVariable(string path)
        {
            path = GetLongPath(path);
            path = ReplacePathWithEnvironmentVariable(path,
                                                    Environment.SpecialFolder.MyPictures, "%PICTURES%");
            path = ReplacePathWithEnvironmentVariable(path,
                                                    Environment.SpecialFolder.Personal, "%DOCUMENTS%");
            path = ReplacePathWithEnvironmentVariable(path,
                                                    Environment.SpecialFolder.DesktopDirectory, "%DESKTOP%");
            path = ReplacePathWithEnvironmentVariable(path,
                                                    Environment.SpecialFolder.ApplicationData, "%APPDATA%");
            path = ReplacePathWithEnvironmentVariable(path,
                                                    Environment.SpecialFolder.Personal, "%PERSONAL%");

            // GetTempPath ends with a separator, so GetDirectoryName strips it and the temp folder
            // itself is the prefix replaced by %TEMP%.
            string tempDir = Path.GetDirectoryName(Path.GetTempPath());
            if (!string.IsNullOrEmpty(tempDir) && !string.IsNullOrEmpty(path))
            {
                if (path.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase))
                {
                    path = "%TEMP%" + path.Substring(tempDir.Length);
                }
            }
            return path;
        }

        /// <summary>
        /// Each placeholder is expanded only when it starts the path, with case ignored in the
        /// test. Expansion uses the current user's folders, so the result follows the account and
        /// machine it runs on.
        /// </summary>
        public static string EnvironmentVariableToPath(string path)
        {
            if (path.StartsWith("%PICTURES%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%PICTURES%", Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            if (path.StartsWith("%DOCUMENTS%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%DOCUMENTS%", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            if (path.StartsWith("%DESKTOP%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%DESKTOP%", Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            }
            if (path.StartsWith("%APPDATA%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%APPDATA%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            if (path.StartsWith("%PERSONAL%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%PERSONAL%", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            if (path.StartsWith("%TEMP%", StringComparison.OrdinalIgnoreCase))
            {
                // %TEMP% expands to the temp folder without a trailing separator, the same form
                // PathToEnvironmentVariable matched.
                path = path.Replace("%TEMP%", Path.GetDirectoryName(Path.GetTempPath()));
            }
            return path;
        }
        #endregion

        /// <summary>
        /// Removes every character listed by Path.GetInvalidFileNameChars, e.g. a/b:c?.txt gives
        /// abc.txt. Nothing else is changed, and the result can be empty.
        /// </summary>
        public static string GetValidFileName(string fileName)
        {
            char[] wildchars = Path.GetInvalidFileNameChars();
            foreach (char wch in wildchars)
            {
                int pos;
                while ((pos = fileName.IndexOf(wch)) >= 0)
                {
                    fileName = fileName.Remove(pos, 1);
                }
            }
            return fileName;
        }
    }
}
