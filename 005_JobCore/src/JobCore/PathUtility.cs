/*
 * Makes a string usable as a file name by turning every character listed by
 * Path.GetInvalidFileNameChars, including both directory separators, into '_'.
 */
using System;
using System.Text;
using System.IO;

namespace JobCore
{
    internal static class PathUtility
    {
        public static string CreateEscasedFileName(string name)
        {
            // エスケープする文字を作成する

            // 置換する文字
            char[] invalidPathChars = { '_' };

            char[] escapePathChars = Path.GetInvalidFileNameChars();

            //新しい文字列を作成する
            StringBuilder sb = new StringBuilder(name);
            //各エスケープする文字を置換する
            foreach (char c in escapePathChars)
            {
                // The first element of invalidPathChars is the single replacement character.
                sb.Replace(c, invalidPathChars[0]);
            }

            name = sb.ToString();

            return name;
        }
    }
}
