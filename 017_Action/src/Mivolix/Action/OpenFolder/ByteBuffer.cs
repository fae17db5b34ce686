/*
 * Reading and writing helpers of the open-folder settings file. ByteBuffer decodes the stored
 * password, walks the elements of the settings file handing each known one to its setter, and
 * writes flags; XmlElementWriter writes the password encoded. The password is DES-encrypted with a
 * key derived from a text key and stored as Base64, the same scheme the job settings use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action.OpenFolder
{
    /// <summary>
    /// Reading helpers of the settings file.
    /// </summary>
    internal static class ByteBuffer
    {
        /// <summary>
        /// Decodes a password written by XmlElementWriter.AddInsertEnCodeString with the same key;
        /// an empty text gives an empty password.
        /// </summary>
        public static string GetDecordString(string text, string key)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            using (DESCryptoServiceProvider des = CreateDes(key))
            using (ICryptoTransform decryptor = des.CreateDecryptor())
            using (MemoryStream msIn = new MemoryStream(Convert.FromBase64String(text)))
            using (CryptoStream cs = new CryptoStream(msIn, decryptor, CryptoStreamMode.Read))
            using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Builds the DES provider whose key and IV are the UTF-8 bytes of the text key, cut or
        /// padded to their lengths.
        /// </summary>
        internal static DESCryptoServiceProvider CreateDes(string key)
        {
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            byte[] desKey = new byte[des.Key.Length];
            byte[] desIV = new byte[des.IV.Length];
            Array.Copy(keyBytes, desKey, Math.Min(keyBytes.Length, desKey.Length));
            Array.Copy(keyBytes, desIV, Math.Min(keyBytes.Length, desIV.Length));
            des.Key = desKey;
            des.IV = desIV;
            return des;
        }

        /// <summary>
        /// Reads the children of the current element up to its end tag named endName, calling the
        /// handler registered under each child's name with the reader on that child. A handler may
        /// leave the reader on the child, on its end tag, or past it.
        /// </summary>
        public static void ReadActionDispatch(XmlReader reader, Dictionary<string, ElementHandler> actionDispatch, string endName)
        {
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return;
            }

            int depth = reader.Depth;
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Depth == depth && reader.LocalName == endName)
                {
                    reader.Read();
                    return;
                }

                ElementHandler handler;
                if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && actionDispatch.TryGetValue(reader.LocalName, out handler))
                {
                    string name = reader.LocalName;
                    handler();
                    if ((reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement) && reader.Depth == depth + 1 && reader.LocalName == name)
                    {
                        reader.Read();
                    }
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// Writes a flag as Message.Enable when set and as false otherwise.
        /// </summary>
        public static void AddInsertValue(XmlWriter writer, string name, bool value)
        {
            writer.WriteElementString(name, value ? Message.Enable : XmlConvert.ToString(false));
        }
    }

    /// <summary>
    /// Writing helper of the settings file.
    /// </summary>
    internal static class XmlElementWriter
    {
        /// <summary>
        /// Writes the value DES-encrypted with the key and Base64-encoded, the inverse of
        /// ByteBuffer.GetDecordString; an empty value is written as an empty element.
        /// </summary>
        public static void AddInsertEnCodeString(XmlWriter writer, string name, string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                writer.WriteElementString(name, string.Empty);
                return;
            }

            byte[] bytesIn = Encoding.UTF8.GetBytes(value);
            using (DESCryptoServiceProvider des = ByteBuffer.CreateDes(key))
            using (ICryptoTransform encryptor = des.CreateEncryptor())
            using (MemoryStream msOut = new MemoryStream())
            {
                using (CryptoStream cs = new CryptoStream(msOut, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(bytesIn, 0, bytesIn.Length);
                    cs.FlushFinalBlock();
                }
                writer.WriteElementString(name, Convert.ToBase64String(msOut.ToArray()));
            }
        }
    }
}
