/*
 * Stores per-format save options as strings, keyed first by SaveFormat name and then by option
 * name, under sections named section.FileFormatSettings.Format. The PDF options
 * OpenEncryptPassword and PrivilegesEncryptPassword are encrypted by SetData and decrypted by
 * GetData. A SecureKeyMethod value of "0" marks that the stored text is encrypted. KeyUtility does
 * the DES work and returns Base64 text, deriving both the key and the IV from one key string.
 */
using System;
using System.IO;
using Mivolix.Action;
using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Security.Cryptography;

namespace JobCore
{
    public class FileFormatSetting
    {
        /// <summary>
        /// The middle part of every section name, as in Save.FileFormatSettings.PDF.
        /// </summary>
        private const string KeySectionName = "FileFormatSettings";

        /// <summary>
        /// Stored next to the passwords; the value "0" tells GetData to decrypt them.
        /// </summary>
        private const string SecureMethodKey = "SecureKeyMethod";

        /// <summary>
        /// The key text KeyUtility uses for both encryption and decryption. Changing it leaves
        /// passwords that are already stored undecryptable.
        /// </summary>
        private const string SecureKeySeq = "CHANGE_ME_SECRET_KEY";

        #region

        /// <summary>
        /// The outer key is the SaveFormat name as text; the inner key is the option name.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();


        public FileFormatSetting()
        {
        }

        public FileFormatSetting(FileFormatSetting src)
        {
            // Both levels are copied into new dictionaries, so later changes to the copy do not
            // reach the source.
            foreach (var key1 in src.settings.Keys)
            {
                this.settings[key1] = new Dictionary<string, string>();
                foreach (var key2 in src.settings[key1].Keys)
                {
                    this.settings[key1][key2] = src.settings[key1][key2];
                }
            }
        }


        public FileFormatSetting(string fileName, string sectionName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            // Every SaveFormat member gets an entry, which is empty when its section has no keys.
            foreach (var SaveFormat in Enum.GetNames(typeof(SaveFormat)))
            {
                this.settings[SaveFormat] = new Dictionary<string, string>();

                string keyName = sectionName + "." + KeySectionName + "." + SaveFormat;

                var keyNames = document.GetSectionKeys(keyName);
                foreach (var key in keyNames)
                {
                    settings[SaveFormat][key] = document.GetValueAsString(keyName, key, string.Empty);
                }
            }

        }

        private bool IsSecureData(JobCore.SaveFormat format, string keyName)
        {
            // Only these two PDF options count as secret. The same option names under other
            // formats are stored as plain text.
            return (format == SaveFormat.PDF) &&
                ((keyName == "OpenEncryptPassword") ||
                (keyName == "PrivilegesEncryptPassword"));
        }

        public string GetData(SaveFormat format, string keyName, string defaultValue)
        {
            var k = format.ToString();

            if (settings.ContainsKey(k) && settings[k].ContainsKey(keyName))
            {
                // Decrypts only when SecureKeyMethod is exactly "0" and the stored value is
                // non-empty. Otherwise the stored text is returned as it is, so an empty password
                // stays empty.
                if (IsSecureData(format, keyName) &&
                    settings[k].ContainsKey(SecureMethodKey) && (settings[k][SecureMethodKey] == "0") &&
                    !string.IsNullOrEmpty(settings[k][keyName]))
                {
                    return KeyUtility.DecryptString(settings[k][keyName], SecureKeySeq);
                }
                else
                {
                    return settings[k][keyName];
                }
            }
            else
            {
                // Also returned when the format has no entry at all.
                return defaultValue;
            }
        }

        public void SetData(SaveFormat format, string keyName, string value)
        {
            var k = format.ToString();
            if (!settings.ContainsKey(k))
            {
                settings[k] = new Dictionary<string, string>();

            }
            // Null or empty passwords are stored unencrypted and leave SecureKeyMethod unchanged.
            if (IsSecureData(format, keyName) && !string.IsNullOrEmpty(value))
            {
                settings[k][keyName] = KeyUtility.EncryptString(value, SecureKeySeq);
                settings[k][SecureMethodKey] = "0";
            }
            else
            {
                settings[k][keyName] = value;
            }
        }

        public void Save(string fileName, string sectionName)
        {
            IniDocument document = new IniDocument();
            document.Load(fileName);

            // Writes every option of every format, SecureKeyMethod included. The file is loaded
            // first so its other sections remain.
            foreach (var SaveFormat in settings.Keys)
            {
                foreach (String keyName in settings[SaveFormat].Keys)
                {
                    string KeyName = sectionName + "." + KeySectionName + "." + SaveFormat;

                    document.SetValueAsString(KeyName, keyName, settings[SaveFormat][keyName]);

                }
            }
            document.Save(fileName);
        }

        internal static class KeyUtility
        {
            public static string EncryptString(string text, string key)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(text);

                // DES uses an 8-byte key and an 8-byte IV. Both are built from the UTF-8 bytes of
                // the same key text through ResizeBytesArray.
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    byte[] bytesKey = System.Text.Encoding.UTF8.GetBytes(key);

                    des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                    des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

                    try
                    {
                        return EncryptBytes(bytes, des);
                    }
                    catch (ArgumentException e)
                    {
                        // Argument errors from the crypto classes are rethrown as a
                        // CryptographicException without the original exception.
                        throw new CryptographicException();
                    }
                }
            }

            private static string EncryptBytes(byte[] bytes, DESCryptoServiceProvider des)
            {
                using (MemoryStream msOut = new MemoryStream())
                {
                    // Encryption operation
                    using (ICryptoTransform encryptor = des.CreateEncryptor())
                    {
                        using (CryptoStream cryptStreamEncr = new CryptoStream(
                            msOut, encryptor, CryptoStreamMode.Write))
                        {
                            cryptStreamEncr.Write(bytes, 0, bytes.Length);
                            // FlushFinalBlock writes the padded last block before the buffer is
                            // read. Without it, the output would be cut short.
                            cryptStreamEncr.FlushFinalBlock();
                        }
                        byte[] encryptedBytes = msOut.ToArray();
                        // Base64 keeps the cipher text storable as an INI string value.
                        return Convert.ToBase64String(encryptedBytes);
                    }
                }
            }


            public static string DecryptString(string text, string key)
            {
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    try
                    {
                        byte[] bytesKey = Encoding.UTF8.GetBytes(key);

                        des.Key = ResizeBytesArray(bytesKey, des.Key.Length);
                        des.IV = ResizeBytesArray(bytesKey, des.IV.Length);

                        // The stored text has to be Base64 of the kind EncryptBytes produces.
                        byte[] encryptedBytes = Convert.FromBase64String(text);

                        using (MemoryStream msIn = new MemoryStream(encryptedBytes))
                        {
                            return DecryptFromStream(des, msIn);
                        }
                    }
                    catch (ArgumentException e)
                    {
                        throw new CryptographicException();
                    }
                }
            }

            private static string DecryptFromStream(DESCryptoServiceProvider des, MemoryStream msIn)
            {
                using (ICryptoTransform decryptor = des.CreateDecryptor())
                {
                    using (CryptoStream cryptStreamDecr = new CryptoStream(
                        msIn, decryptor, CryptoStreamMode.Read))
                    {
                        // The decrypted bytes are read as UTF-8, which matches the encoding
                        // EncryptString uses.
                        using (StreamReader reader = new StreamReader(cryptStreamDecr, Encoding.UTF8))
                        {
                            string text = reader.ReadToEnd();
                            return text;
                        }
                    }
                }
            }

            private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
            {
                byte[] newBytesArray = new byte[newSize];

                // A shorter input is copied in and the remaining bytes are left at zero.
                if (bytes.Length <= newSize)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newBytesArray[i] = bytes[i];
                    }
                }
                else
                {
                    // A longer input is folded in by XOR, with byte i going to slot i mod newSize.
                    // For example, 10 bytes folded into 8 slots give slot0 = b0^b8, slot1 = b1^b9,
                    // and slots 2 to 7 = b2 to b7.
                    int j = 0;
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        newBytesArray[j++] ^= bytes[i];
                        if (j >= newBytesArray.Length)
                        {
                            j = 0;
                        }
                    }
                }
                return newBytesArray;
            }
        }
        #endregion
    }
}
