/*
 * Keeps option strings for each file format in nested dictionaries, keyed first by SaveFormat name
 * and then by option key. They are loaded from and saved to INI sections named
 * "<section>.FileFormatSettings.<format>". For the two PDF password keys, SetData stores a
 * DES-encrypted Base64 value and sets the marker key SecureKeyMethod to "0", and GetData decrypts
 * only when that marker is present. The marker sits in the same dictionary, so Save writes it and
 * the file constructor reads it back with the other keys, which lets encrypted passwords survive a
 * save-and-load cycle.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Security.Cryptography;

namespace DocumentCapture
{
    public class FileFormatSetting
    {
        #region Consts

        /// <summary>
        /// Middle part of every section name; for section "Save" and format PDF the full section is
        /// "Save.FileFormatSettings.PDF".
        /// </summary>
        private const string KeySectionName = "FileFormatSettings";
        /// <summary>
        /// Key of the marker written next to an encrypted value; GetData decrypts only when it
        /// equals "0".
        /// </summary>
        private const string SecureMethodKey = "SecureKeyMethod";
        /// <summary>
        /// Key text handed to KeyUtility in both directions, so values encrypted with it can only
        /// be read back with the same text.
        /// </summary>
        private const string SecureKeySeq = "<secure-key-placeholder>";

        #endregion

        #region Constructors

        public FileFormatSetting()
        {
        }

        /// <summary>
        /// Gives each format a new inner dictionary so that later SetData calls on one object do
        /// not show up in the other; the string values themselves are shared because strings are
        /// immutable.
        /// </summary>
        public FileFormatSetting(FileFormatSetting src)
        {
            foreach (string formatType in src.settings.Keys)
            {
                settings[formatType] = new Dictionary<string, string>();
                foreach (string data in src.settings[formatType].Keys)
                {
                    settings[formatType][data] = src.settings[formatType][data];
                }
            }
        }

        /// <summary>
        /// Every SaveFormat name gets a dictionary, even when its section is missing or empty.
        /// </summary>
        public FileFormatSetting(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            foreach (string format in Enum.GetNames(typeof(SaveFormat)))
            {
                settings[format] = new Dictionary<string, string>();

                string sectionKey = sectionName + "." + KeySectionName + "." + format;
                IEnumerable<string> keys = doc.GetSectionKeys(sectionKey);

                foreach (string keyName in keys)
                {
                    // Each key in the section is copied as text, the SecureKeyMethod marker
                    // included, and nothing is decrypted at load time.
                    settings[format][keyName] = doc.GetValueAsString(sectionKey, keyName,
                        String.Empty);
                }
            }
        }

        #endregion

        #region Private Attributes

        Dictionary<string, Dictionary<string, string>> settings = new
            Dictionary<string, Dictionary<string,string>>();

        #endregion

        #region Private Methods

        /// <summary>
        /// Only OpenEncryptPassword and PrivilegesEncryptPassword under PDF count as secret; the
        /// same key names under any other format are kept as plain text.
        /// </summary>
        private bool IsSecureData(SaveFormat format, string keyName)
        {
            return (format == SaveFormat.PDF && (keyName == "OpenEncryptPassword" ||
                keyName == "PrivilegesEncryptPassword"));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get a file format setting data.
        /// </summary>
        /// <param name="format">A file format type.</param>
        /// <param name="keyName">A key name of a data to get.
        /// This is defined for each <see cref="SaveFormat">file format</see>.</param>
        /// <param name="defaultValue">A default value is returned if the setting value is
        /// not found with a specified format and the key name.</param>
        /// <returns>A setting value as string.</returns>
        public string GetData(SaveFormat format, string keyName, string defaultValue)
        {
            string formatType = format.ToString();
            if (settings.ContainsKey(formatType))
            {
                // Decryption needs a secret key, a marker equal to "0" and a non-empty stored
                // value; if any of these fails, the stored text is returned unchanged.
                if (settings[formatType].ContainsKey(keyName))
                {
                    // Decrypt a secure data.
                    if (IsSecureData(format, keyName) && settings[formatType].ContainsKey(
                        SecureMethodKey) && settings[formatType][SecureMethodKey] == "0" && !String.IsNullOrEmpty(settings[formatType][keyName]))
                    {
                        return KeyUtility.DecryptString(settings[formatType][keyName],
                            SecureKeySeq);
                    }
                    return settings[formatType][keyName];
                }
            }
            // Reached for an unknown format or key, and the default is returned as given.
            return defaultValue;
        }
        
        /// <summary>
        /// Set a file format setting data.
        /// </summary>
        /// <param name="format">A file format type.</param>
        /// <param name="keyName">A key name of a data to set.
        /// This is defined for each <see cref="SaveFormat"/>.</param>
        /// <param name="value">A setting value as string.</param>
        public void SetData(SaveFormat format, string keyName, string value)
        {
            string formatType = format.ToString();
            // Creates the inner dictionary on first use, as happens for an object built by the
            // parameterless constructor.
            if (!settings.ContainsKey(formatType))
            {
                settings[formatType] = new Dictionary<string, string>();
            }
            // Encrypt a secure data.
            if (IsSecureData(format, keyName) && !String.IsNullOrEmpty(value))
            {
                settings[formatType][keyName] = KeyUtility.EncryptString(value, 
                    SecureKeySeq);
                // Sets the marker that GetData checks before it decrypts.
                settings[formatType][SecureMethodKey] = "0";
            }
            else
            {
                // Plain path, also taken by a secret key with an empty or null value; an existing
                // SecureKeyMethod marker is not cleared here.
                settings[formatType][keyName] = value;
            }
        }

        /// <summary>
        /// Loads the existing file, writes each stored key into its format section, then saves the
        /// file.
        /// </summary>
        public void Save(string fileName, string sectionName)
        {
            IniDocument doc = new IniDocument();
            doc.Load(fileName);

            foreach (string format in settings.Keys)
            {
                foreach (string keyName in settings[format].Keys)
                {
                    string sectionKey = sectionName + "." + KeySectionName + "." + format;
                    doc.SetValueAsString(sectionKey, keyName, settings[format][keyName]);
                }
            }

            doc.Save(fileName);
        }

        #endregion

        #region KeyUtility ecrypt tool

        /// <summary>
        /// Wraps DES with a key derived from a string. The string's UTF-8 bytes are fitted to the
        /// key and IV sizes by ResizeBytesArray, so the same string serves as both key and IV, and
        /// ciphertext is carried as Base64.
        /// </summary>
        internal static class KeyUtility
        {
            #region Encryption

            /// <summary>
            /// Encrypt a string. (C#)
            /// </summary>
            /// <param name="text">A string to encrypt.</param>
            /// <param name="key">A secure key to be applied encryption.</param>
            /// <returns>Encrypted data.</returns>
            public static string EncryptString(string text, string key)
            {
                byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    byte[] secKey = System.Text.Encoding.UTF8.GetBytes(key);
                    // A DES key and IV are 8 bytes each, so a longer key string is folded down to
                    // that size and a shorter one is zero-padded.
                    des.Key = ResizeBytesArray(secKey, des.Key.Length);
                    des.IV = ResizeBytesArray(secKey, des.IV.Length);
                    try
                    {
                        // Argument errors from encryption are rethrown as CryptographicException;
                        // the key setup above runs outside this try.
                        return EncryptBytes(data, des);
                    }
                    catch (System.ArgumentException)
                    {
                        throw new CryptographicException();
                    }
                }
            }

            private static string EncryptBytes(byte[] bytesIn,
                DESCryptoServiceProvider des)
            {
                using (MemoryStream msOut = new MemoryStream())
                {
                    using (ICryptoTransform encryptor = des.CreateEncryptor())
                    {
                        using (CryptoStream csEncrypt = new CryptoStream(msOut, 
                            encryptor, CryptoStreamMode.Write))
                        {
                            csEncrypt.Write(bytesIn, 0, bytesIn.Length);
                            // FlushFinalBlock writes the padded last block; without it the output
                            // would be missing its final bytes and could not be decrypted.
                            csEncrypt.FlushFinalBlock();
                        }

                        // ToArray still works on the MemoryStream after the CryptoStream has
                        // closed it, and by then it holds every encrypted byte.
                        byte[] bytes = msOut.ToArray();
                        return Convert.ToBase64String(bytes);
                    }
                }
            }

            #endregion

            #region Decryption

            /// <summary>
            /// Decrypt a string. (C#)
            /// </summary>
            /// <param name="text">A string to decrypt.</param>
            /// <param name="key">A secure key to be applied decryption.</param>
            /// <returns>Decrypted data.</returns>
            public static string DecryptString(string text, string key)
            {
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    try
                    {
                        byte[] secKey = System.Text.Encoding.UTF8.GetBytes(key);
                        des.Key = ResizeBytesArray(secKey, des.Key.Length);
                        des.IV = ResizeBytesArray(secKey, des.IV.Length);
                        // The input must be Base64 text as produced by EncryptString, and the
                        // decrypted bytes are read back as UTF-8.
                        byte[] bytes = Convert.FromBase64String(text);

                        using (MemoryStream msIn = new MemoryStream(bytes))
                        {
                            return DecryptFromStream(des, msIn);
                        }
                    }
                    catch (System.ArgumentException)
                    {
                        throw new CryptographicException();
                    }
                }
            }

            private static string DecryptFromStream(DESCryptoServiceProvider des,
                MemoryStream msIn)
            {
                using (ICryptoTransform decryptor = des.CreateDecryptor())
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msIn, decryptor,
                        CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt, 
                            System.Text.Encoding.UTF8))
                        {
                            // ReadToEnd pulls the whole stream through the decryptor, so a wrong
                            // key or damaged data fails here when the padding is removed.
                            string result = srDecrypt.ReadToEnd();
                            return result;
                        }
                    }
                }
            }

            #endregion

            #region Common Private Method

            /// <summary>
            /// Fits bytes to newSize. A longer input is XORed in cyclically: 10 bytes into 8 give
            /// b0^b8 at position 0 and b1^b9 at position 1, with positions 2 to 7 unchanged. A
            /// shorter or equal input is copied as is, and the rest stays zero, so 5 bytes into 8
            /// leave the last 3 as zero.
            /// </summary>
            private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
            {
                byte[] newArray = new byte[newSize];
                if (bytes.Length > newSize)
                {
                    int pos = 0;
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        // XOR onto the zero-filled array, so the first pass just copies and later
                        // passes mix bytes in.
                        newArray[pos++] ^= bytes[i];

                        if (pos >= newArray.Length)
                        {
                            // Wraps back to the start once the array is full.
                            pos = 0;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newArray[i] = bytes[i];
                    }
                }

                return newArray;
            }

            #endregion
        }

        #endregion
    }
}
