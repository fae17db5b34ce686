/*
 * Encrypts and decrypts stored passwords with DES: the key text's UTF-8 bytes, cut or XOR-folded
 * to 8 bytes, serve as both key and IV, and the cipher text is kept as Base64. This is the same
 * scheme as the settings model's FileFormatSetting.KeyUtility, so both read each other's values.
 * WriteEncodeTextToXml writes one element holding the encrypted text (empty text stays empty).
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Mivolix.Core
{
	internal static class KeyUtility
	{
		/// <summary>
		/// Writes an element whose content is the encrypted form of the plain text.
		/// </summary>
		public static void WriteEncodeTextToXml(XmlWriter writer, string name, string plainText, string key)
		{
			writer.WriteElementString(name, string.IsNullOrEmpty(plainText) ? string.Empty : EncryptString(plainText, key));
		}

		public static string EncryptString(string text, string key)
		{
			byte[] bytesIn = System.Text.Encoding.UTF8.GetBytes(text);

			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{
				byte[] keyTmp = System.Text.Encoding.UTF8.GetBytes(key);
				des.Key = ResizeBytesArray(keyTmp, des.Key.Length);
				des.IV = ResizeBytesArray(keyTmp, des.IV.Length);

				try
				{
					using (MemoryStream msOut = new MemoryStream())
					{
						using (ICryptoTransform encryptor = des.CreateEncryptor())
						using (CryptoStream cs = new CryptoStream(msOut, encryptor, CryptoStreamMode.Write))
						{
							cs.Write(bytesIn, 0, bytesIn.Length);
							cs.FlushFinalBlock();
						}
						return Convert.ToBase64String(msOut.ToArray());
					}
				}
				catch (ArgumentException)
				{
					throw new CryptographicException();
				}
			}
		}

		/// <summary>
		/// Decrypts Base64 text written by EncryptString; text that is not cipher text of this key
		/// throws CryptographicException.
		/// </summary>
		public static string DecryptString(string text, string key)
		{
			using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
			{
				byte[] keyTmp = System.Text.Encoding.UTF8.GetBytes(key);
				des.Key = ResizeBytesArray(keyTmp, des.Key.Length);
				des.IV = ResizeBytesArray(keyTmp, des.IV.Length);
				try
				{
					byte[] bytesIn = Convert.FromBase64String(text);
					using (MemoryStream msIn = new MemoryStream(bytesIn))
					using (ICryptoTransform decryptor = des.CreateDecryptor())
					using (CryptoStream cs = new CryptoStream(msIn, decryptor, CryptoStreamMode.Read))
					using (StreamReader sr = new StreamReader(cs, System.Text.Encoding.UTF8))
					{
						return sr.ReadToEnd();
					}
				}
				catch (ArgumentException)
				{
					throw new CryptographicException();
				}
			}
		}

		private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
		{
			byte[] newBytes = new byte[newSize];
			if (bytes.Length <= newSize)
			{
				for (int i = 0; i < bytes.Length; i++)
				{
					newBytes[i] = bytes[i];
				}
			}
			else
			{
				int pos = 0;
				for (int i = 0; i < bytes.Length; i++)
				{
					newBytes[pos] ^= bytes[i];
					pos++;
					if (pos >= newBytes.Length)
						pos = 0;
				}
			}
			return newBytes;
		}
	}
}
