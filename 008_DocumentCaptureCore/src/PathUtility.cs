/*
 * Turns any text into a fragment that is safe for a file name by replacing every character the
 * platform forbids in file names, path separators included, with '_'; on Windows, "A/B:C" becomes
 * "A_B_C".
 */
using System;
using System.Text;
using System.IO;

namespace DocumentCapture.Core
{
    static class PathUtility
    {
        /// <summary>
        /// File name に利用できないCharacterをEscapeします
        /// </summary>
        public static string CreateEscasedFileName(string name)
        {
            char[] invalidFileCharacters = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(name);
            foreach (char c in invalidFileCharacters)
            {
                sb.Replace(c, '_');
            }
            name = sb.ToString();
            return name;
        }
    }
}
