/*
 * Static helpers shared by the capture code. They cover hex text for definition values, unique
 * temp file names, strings cut to fit a byte limit in the system code page, and localized strings
 * read from per-language definition files. They also compare scan areas, build per-model registry
 * key paths, and resolve short paths to their long form. Known folders in a path can be swapped
 * for %NAME% tokens and restored, and PNG saving falls back to other methods when a direct save
 * fails. The only shared state is the cached temp folder and counter used by GetTempFileName.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Globalization;
using System.Drawing.Imaging;
using System.Security.Permissions;
using System.Security;
using DocumentCapture.Core;
using JobCore;

namespace DocumentCapture
{
    /// <summary>構成定義に関連するユーティリティ</summary>
    public static class ProjectUtility
    {

        /// <summary>指定した文字列から、16進数表記をint値に変換</summary>
        public static int ReadHex(string value)
        {
            // Inputs of three characters or fewer, counted before trimming, return 0.
            // Convert.ToInt32 with base 16 accepts an optional 0x prefix, so "0x00FF" returns 255,
            // while a non-hex string throws FormatException.
            if (value.Length > 3)
            {
                value = value.Trim();
                return Convert.ToInt32(value, 16);
            }
            return 0;
        }

        /// <summary>指定したint値から、16進数文字列に変換する</summary>
        public static string CreateHexString( int value)
        {
            string str = string.Empty;
            // Pads to at least four uppercase digits, so 255 becomes "0x00FF", which ReadHex reads
            // back as 255.
            str = value.ToString("X4");
            return "0x" + str;
        }

        /// <summary>
        /// Tolerance used by IsAlmostGreater on each axis, so a paper 0.05 larger than the scan
        /// area still counts as fitting.
        /// </summary>
        private const float Epsilon = 0.1f;

        /// <summary>
        /// The counter starts at 0 and advances only past names that already exist. A caller must
        /// therefore create the file before asking again, or it receives the same name.
        /// </summary>
        private static int tempCounter = 0;
        private static string tempPath;

        /// <summary>テンポラリファイル名を返す</summary>
        public static string GetTempFileName()
        {
            // The temp subfolder is resolved and created on the first call only, then cached for
            // the life of the process.
            if (tempPath == null)
            {
                tempPath = Path.Combine(Path.GetTempPath(), "RaltaRex");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }
            }

            String tempFileName = Path.Combine(tempPath, "temp" + tempCounter + ".tmp");
            while (File.Exists(tempFileName))
            {
                tempCounter++;
                tempFileName = Path.Combine(tempPath,
                    "temp" + tempCounter + ".tmp");
            }
            return tempFileName;
        }

        /// <summary>指定したバイト数以下の文字列である場合にtrue</summary>
        /// <param name="text">文字列</param>
        /// <param name="maxLengthInBytes">文字列が取り得る最大値</param>
        /// <returns>指定した値以内の場合はtrue</returns>
        public static bool IsValidLengthStringInBytes(string text, int maxLengthInBytes)
        {
            if (string.IsNullOrEmpty(text))
            {
                // A null or empty string takes zero bytes, so it is valid for any non-negative
                // limit.
                return maxLengthInBytes >= 0;
            }
            // Bytes are counted in the system ANSI code page, so the same text can need a
            // different number of bytes on another locale.
            return Encoding.Default.GetByteCount(text) <= maxLengthInBytes;
        }

        /// <summary>指定したバイト数以内におさまる文字列を返す</summary>
        public static string SubStringWithByteLength(string text, int maxLenInBytes)
        {
            int byteLength = 0;
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                // Each character is encoded on its own. With a limit of 5 and characters of 2
                // bytes each, two characters (4 bytes) are kept and the third is dropped. The loop
                // stops at the first character that does not fit, so no later, shorter character
                // is added.
                byte[] bytes = Encoding.Default.GetBytes(new Char[]{c});
                if (bytes.Length + byteLength > maxLenInBytes)
                {
                    break;
                }
                sb.Append(c);
                byteLength += bytes.Length;
            }
            return sb.ToString();
        }

        /// <summary>言語別文字列定義ファイルの読み込み</summary>
        /// <param name="baseDir">言語別文字列定義ファイルの保存ディレクトリ</param>
        /// <param name="name">ファイル名（文字列リソース）</param>
        /// <param name="keyName">キー名</param>
        public static string LoadString(string baseDir, string name, string keyName)
        {
            string iniFileName = GetStringFileName(baseDir, name);
            if (File.Exists(iniFileName))
            {
                IniDocument iniDoc = new IniDocument();
                iniDoc.Load(iniFileName);
                // The "String" section is tried first, and the "-" section is used only when that
                // value is empty. A missing file or missing key yields an empty string.
                string val = iniDoc.GetValueAsString("String", keyName, string.Empty);
                if (string.IsNullOrEmpty(val))
                {
                    val = iniDoc.GetValueAsString("-", keyName, string.Empty);
                }
                return val;
            }
            return string.Empty;
        }

        /// <summary>大きいほうのサイズを返す</summary>
        public static void ReplaceIfLarge(ref DcSizeF sz1, DcSizeF sz2)
        {
            // Replaces only when sz2 is at least as large in both dimensions. With sz1 of 8.5 by
            // 14 and sz2 of 11.7 by 16.5, sz1 becomes sz2; with sz2 of 11.7 by 11 it stays,
            // because the height is smaller.
            if (sz1.Width <= sz2.Width && sz1.Height <= sz2.Height)
            {
                sz1 = sz2;
            }
        }

        /// <summary>指定した原稿サイズが印刷範囲に収まるかを判定する</summary>
        public static bool IsAlmostGreater(DcSizeF szArea, DcRectangleF paperArea)
        {
            // With an area of 8.5 wide, a paper 8.55 wide passes (8.6 ≥ 8.55), but a paper 8.7
            // wide does not.
            return (szArea.Width + Epsilon >= paperArea.Width) &&
                (szArea.Height + Epsilon >= paperArea.Height);
        }

        /// <summary>モデルIDごとのファイル形式保存レジストリパスを返す</summary>
        public static string GetDocumentCaptureSaveFormatRegsitryKey(DeviceInfo di)
        {
            // The model id is written as at least four uppercase hex digits with invariant
            // culture, so model 0x1A2 gives a key ending in "Model01A2".
            string keyName = @"Software\Mivolix\Document Capture\Model" +
               di.ModelId.ToString("X4", CultureInfo.InvariantCulture);
            return keyName;
        }

        /// <summary>ロングファイル名に解決できるのであれば、返却する</summary>
        /// <param name="path">パス名</param>
        /// <returns>ロングファイル名</returns>
        public static string GetLongPath(string path)
        {
            // ファイルが存在しないのであれば、ディレクトリのロングファイル名を取得する
            if (string.IsNullOrEmpty(path))
            {
                // Null or empty input is returned as given.
                return path;
            }
            else if (!File.Exists(path) && !Directory.Exists(path))
            {
                // For a path that is neither a file nor a folder, the parent is resolved recursively
                // and the last name is appended. The recursion stops at a root, whose parent is empty.
                try
                {
                    string parentDir = Path.GetDirectoryName(path);
                    if (string.IsNullOrEmpty(parentDir))
                    {
                        return path;
                    }
                    else
                    {
                        return Path.Combine(GetLongPath(parentDir), Path.GetFileName(path));
                    }
                }
                catch (ArgumentException)
                {
                    // GetDirectoryName throws ArgumentException for invalid path characters; the
                    // path is then returned as given.
                    return path;
                }
            }
            else
            {
                string root = Path.GetPathRoot(path);
                string[] parts = path.Substring(root.Length).Split(Path.DirectorySeparatorChar);

                string fullPath = root;
                foreach (string part in parts)
                {
                    DirectoryInfo di = new DirectoryInfo(fullPath);
                    // Each component is looked up in its parent directory to get its on-disk long
                    // name, which replaces a short 8.3 name. If the lookup does not return exactly
                    // one entry, the original path is returned unchanged.
                    FileSystemInfo[] fsi = di.GetFileSystemInfos(part);

                    if (fsi.Length == 1)
                        fullPath = fsi[0].FullName;
                    else
                        return path;
                }
                return fullPath;
            }
        }

        /// <summary>保存形式の名称からレジストリ名を保存する</summary>
        public static string MakeSaveRegistryName(int modelId, int projectId, int streamNumber) 
        {
            // Stream 0 has no suffix. Model 0x1A2, project 7 and stream 3 give
            // "Model01A2\CustomProject0007.03", while stream 0 gives
            // "Model01A2\CustomProject0007".
            if (streamNumber == 0) {
                return @"Software\Mivolix\Document Capture\Model" + modelId.ToString("X4") + "\\CustomProject" + projectId.ToString("D4");
            } else {
                return @"Software\Mivolix\Document Capture\Model" + modelId.ToString("X4") + "\\CustomProject" + projectId.ToString("D4") + "." + streamNumber.ToString("D2");
            }
        }

        private static string GetStringFileName(string baseDir, string name)
        {
            string str = baseDir + "\\" + name;
            CultureInfo ci = Thread.CurrentThread.CurrentUICulture;
            // Tries the full UI culture tag first, then the two-letter language, then the neutral
            // file. For ja-JP this gives "String_ja_JP.def", then "String_ja.def", then
            // "String.def". The last fallback is returned even if it does not exist.
            string checkedName = ci.IetfLanguageTag;
            checkedName = checkedName.Replace('-', '_');
            string iniFileName = str + Path.DirectorySeparatorChar + "String_" + checkedName + ".def";
            if (!File.Exists(iniFileName))
            {
                iniFileName = str + Path.DirectorySeparatorChar + "String_" + ci.TwoLetterISOLanguageName + ".def";
                if (!File.Exists(iniFileName))
                {
                    iniFileName = str + Path.DirectorySeparatorChar + "String.def";
                }
            }
            return iniFileName;
        }

        private static string ReplacePathWithEnvironmentVariable(string path,
            Environment.SpecialFolder specialFolder, string environmentaValiable)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            string folderPath = Environment.GetFolderPath(specialFolder);
            if (string.IsNullOrEmpty(folderPath))
            {
                return path;
            }

            // The token is substituted only when the path begins with the folder; the prefix test
            // ignores case.
            if (path.StartsWith(folderPath, StringComparison.OrdinalIgnoreCase))
            {
                path = environmentaValiable + path.Substring(folderPath.Length);
            }
            return path;
        }

        public static string PathToEnvironmentVariable(string path)
        {
            // ロングファイル名に変換してから処理する
            path = GetLongPath(path);

            // Pictures is tested before Documents, so a pictures folder that lies inside the
            // documents folder keeps its own token instead of becoming a subpath of %DOCUMENTS%.
            path = ReplacePathWithEnvironmentVariable(path,
                System.Environment.SpecialFolder.MyPictures, "%PICTURES%");
            path = ReplacePathWithEnvironmentVariable(path,
                System.Environment.SpecialFolder.Personal, "%DOCUMENTS%");
            path = ReplacePathWithEnvironmentVariable(path,
                System.Environment.SpecialFolder.DesktopDirectory, "%DESKTOP%");

            path = ReplacePathWithEnvironmentVariable(path,
                System.Environment.SpecialFolder.ApplicationData, "%APPDATA%");
            path = ReplacePathWithEnvironmentVariable(path,
                System.Environment.SpecialFolder.Personal, "%PERSONAL%");

            // TEMPフォルダも収録したいので. 既存のものを使用すると見えないユーザなどもあるためにTEMPフォルダを取得する
            string tempDir = Path.GetDirectoryName(Path.GetTempPath());
            if (!String.IsNullOrEmpty( tempDir) && !string.IsNullOrEmpty( path) ) 
            {
                if (path.StartsWith(tempDir, StringComparison.OrdinalIgnoreCase))
                {
                    path = "%TEMP%" + path.Substring(tempDir.Length);
                }
            }
            return path;
        }

        public static string EnvironmentVariableToPath(string path)
        {
            // Restores each token only when it starts the path, using the current user's folders,
            // so a saved path follows the user's actual folders on this machine.
            if (path.StartsWith("%PICTURES%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%PICTURES%", 
                   Environment.GetFolderPath(Environment.SpecialFolder.MyPictures));
            }
            if (path.StartsWith("%DOCUMENTS%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%DOCUMENTS%", 
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            if (path.StartsWith("%DESKTOP%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%DESKTOP%",
                    Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
            }
            if (path.StartsWith("%APPDATA%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%APPDATA%", 
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            }
            if (path.StartsWith("%PERSONAL%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%PERSONAL%",
                   Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            }
            if (path.StartsWith("%TEMP%", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Replace("%TEMP%", 
                    Path.GetDirectoryName(Path.GetTempPath()));
            }

            return path;
        }

        /// <summary>
        /// Callers must hold unmanaged-code permission under code access security.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
        public static void SaveAsPng(Image img, string fileName)
        {
            bool isSaved = false;
            try
            {
                // A direct save is tried first, and any exception from it is swallowed. Only the
                // fallback saves below can throw to the caller.
                img.Save(fileName, ImageFormat.Png);
                isSaved = true;
            }
            catch (Exception)
            {
            }
            if (!isSaved)
            {
                // 24-bit RGB images are re-saved through their raw pixel buffer; all other formats
                // are copied into a new Bitmap and saved from that copy.
                if (img.PixelFormat == PixelFormat.Format24bppRgb)
                {
                    SavePngWithRawBytes( img, fileName);
                }
                else
                {
                    using (Bitmap tempBmp = new Bitmap(img))
                    {
                        tempBmp.Save(fileName, ImageFormat.Png);
                    }
                }
            }
        }

        public static string GetValidFileName(string fileName)
        {
            //使用不可文字がないかを検査
            char[] badStrAry = Path.GetInvalidFileNameChars();
            foreach (char badStr in badStrAry)
            {
                int i;
                // Removes every occurrence of each invalid file-name character, so "a/b:c" becomes
                // "abc". An input made only of invalid characters becomes empty.
                while ((i = fileName.IndexOf(badStr)) >= 0)
                {
                    fileName = fileName.Remove(i, 1);
                }
            }
            return fileName;
        }

        private static void SavePngWithRawBytes(Image img, string fileName)
        {
            BitmapData imgBuffer = null;
            // The cast throws InvalidCastException if the image is not a Bitmap.
            Bitmap bmp = (Bitmap)img;
            try
            {
                int stride;
                imgBuffer = bmp.LockBits(new Rectangle(0, 0, img.Width, img.Height), ImageLockMode.ReadOnly, bmp.PixelFormat);
                stride = imgBuffer.Stride;
                // The new Bitmap wraps the locked pixel memory through Scan0 and stride instead of
                // copying it, so the buffer must stay locked until this Bitmap has been saved and
                // disposed.
                using (Bitmap tempBitmap = new Bitmap(img.Width, img.Height, stride, img.PixelFormat, imgBuffer.Scan0))
                {
                    // Copies the DPI so the PNG keeps the source resolution.
                    tempBitmap.SetResolution(img.HorizontalResolution, img.VerticalResolution);
                    tempBitmap.Save(fileName, ImageFormat.Png);
                }
            }
            finally
            {
                // Unlocks only if LockBits succeeded; unlocking runs after the wrapping Bitmap has
                // been disposed.
                if (imgBuffer != null)
                {
                    bmp.UnlockBits(imgBuffer);
                }
            }
        }

    }
}
