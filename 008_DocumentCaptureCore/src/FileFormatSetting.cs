/*
 * Keeps per-save-format key/value settings as a dictionary of dictionaries, read from an INI
 * document and written back to it under sections named "<section>.FileFormatSettings.<format>".
 * GetData and SetData read and write single values. For the two PDF password keys, SetData stores
 * a DES-encrypted Base64 string and marks that format with SecureKeyMethod "0", and GetData
 * decrypts only when that marker is present. Save loads the existing file, overwrites every key
 * held in memory and saves it again. The nested KeyUtility does the encryption, deriving both the
 * DES key and the IV from one constant string.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.IO;

namespace DocumentCapture.Core
{
	public class FileFormatSetting
	{
		private const string KeySectionName = "FileFormatSettings";

		private const string SecureMethodKey = "SecureKeyMethod";
		//キーは共通セットアッププログラムと合わせる
		private const string SecureKeySeq = "<SECURE_KEY_PLACEHOLDER>";
		/// <summary>
		/// The outer key is a SaveFormat name. The inner dictionary maps a key name to its stored
		/// text, which is ciphertext for the PDF password keys.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> settings = new Dictionary<string, Dictionary<string, string>>();

		/// <summary>
		/// 既定のコンストラクタ
		/// </summary>
		public FileFormatSetting()
		{ }

		/// <summary>
		/// コピーコンストラクタ
		/// </summary>
		/// <param name="src"></param>
		public FileFormatSetting(FileFormatSetting src)
		{
			foreach (string format in src.settings.Keys)
			{
				// New inner dictionaries are made so that the copy and the source never share a
				// mutable dictionary. The string values themselves are immutable, so sharing them
				// is harmless.
				settings[format] = new Dictionary<string, string>();
				foreach (string keyName in src.settings[format].Keys)
				{
					settings[format][keyName] = src.settings[format][keyName];
				}
			}
		}

		/// <summary>
		/// ファイルから読み取るイニシャライザ
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="sectionName"></param>
		public FileFormatSetting(string fileName, string sectionName)
		{
			IniDocument doc = new IniDocument();
			doc.Load(fileName);

			// Every SaveFormat name gets an inner dictionary even when the file has no section for
			// it. GetData then finds the format but not the key, and returns its default.
			foreach (string format in Enum.GetNames(typeof(SaveFormat)))
			{
				//iniをもとに格納場所を初期化
				settings[format] = new Dictionary<string, string>();

				// For example, sectionName "Job1" and format "PDF" give the section
				// "Job1.FileFormatSettings.PDF". Save builds the same name, so a load and a save
				// round-trip.
				string formatSectionName = sectionName + "." + FileFormatSetting.KeySectionName + "." + format;

				IEnumerable<string> keys = doc.GetSectionKeys(formatSectionName);
				foreach (string key in keys)
				{
					settings[format][key] = doc.GetValueAsString(formatSectionName, key, string.Empty);
				}
			}
		}

		private bool IsSecureData(SaveFormat format, string keyName)
		{
			//OpenEncryptPassword or PrivilegesEncryptPasswordならtrue
			return (format == SaveFormat.PDF &&
				(keyName == "OpenEncryptPassword" || keyName == "PrivilegesEncryptPassword"));
		}

		public string GetData(SaveFormat format, string keyName, string defaultValue)
		{
			string sectionName = format.ToString();
			if (settings.ContainsKey(sectionName) && settings[sectionName].ContainsKey(keyName))
			{
				// A password is decrypted only when the format also carries the SecureKeyMethod
				// marker "0". Otherwise the stored text is returned as is, and an empty stored
				// value is also returned unchanged.
				if (IsSecureData(format, keyName))
				{
					if (settings[sectionName].ContainsKey(SecureMethodKey) &&
						settings[sectionName][SecureMethodKey] == "0")
					{
						if (!string.IsNullOrEmpty(settings[sectionName][keyName]))
						{
							return KeyUtility.DecryptString(settings[sectionName][keyName], SecureKeySeq);
						}
					}
				}
				return settings[sectionName][keyName];
			}

			return defaultValue;
		}

		public void SetData(SaveFormat format, string keyName, string value)
		{
			//空を指定してあったらnullにしない
			if (string.IsNullOrEmpty(value)) value = string.Empty;

			string sectionName = format.ToString();
			if (!settings.ContainsKey(sectionName))
				settings[sectionName] = new Dictionary<string, string>();

			// An empty password is stored as plain empty text and leaves the marker untouched.
			if (IsSecureData(format, keyName) && !string.IsNullOrEmpty(value))
			{
				settings[sectionName][keyName] = KeyUtility.EncryptString(value, SecureKeySeq);
				// The marker sits in the same format dictionary as the passwords, so Save writes
				// it to the INI file and a later load lets GetData know to decrypt.
				settings[sectionName][SecureMethodKey] = "0";
			}
			else
			{
				settings[sectionName][keyName] = value;
			}
		}

		/// <summary>
		/// ファイルに保存する
		/// </summary>
		/// <param name="fileName"></param>
		/// <param name="sectionName"></param>
		public void Save(string fileName, string sectionName)
		{
			IniDocument doc = new IniDocument();
			doc.Load(fileName);

			foreach (string format in settings.Keys)
			{
				foreach (string keyName in settings[format].Keys)
				{
					string formatSectionName = sectionName + "." + FileFormatSetting.KeySectionName + "." + format;
					doc.SetValueAsString(formatSectionName, keyName, settings[format][keyName]);
				}
			}

			doc.Save(fileName);
		}

		internal static class KeyUtility
		{
		
			public static string EncryptString(string text, string key)
			{
				//文字列をバイト型配列に変換
				byte[] bytesIn = System.Text.Encoding.UTF8.GetBytes(text);

				using (DESCryptoServiceProvider des =
						new DESCryptoServiceProvider())
				{
					//共有キーと初期化ベクタを決定
					//鍵は、必ず8バイトになるようにする
					//IVは、必ず8バイト以上になるようにする
					byte[] keyTmp = System.Text.Encoding.UTF8.GetBytes(key);
					// DES needs an 8-byte key and an 8-byte IV. Both are cut from the same UTF-8
					// bytes, so the key and the IV come out identical.
					des.Key = ResizeBytesArray(keyTmp, des.Key.Length);
					des.IV = ResizeBytesArray(keyTmp, des.IV.Length);

					try
					{
						return EncryptBytes(bytesIn, des);

					}
					catch (System.ArgumentException)
					{
						//受け取った引数が暗号化できない
						throw new System.Security.Cryptography.CryptographicException();
					}
				}
			}

			/// <summary>
			/// バイト型配列を、DES共通鍵暗号方式で暗号化して、Base64で返す
			/// </summary>
			/// <param name="bytesIn">暗号化するバイト配列</param>
			/// <param name="des">暗号化に使用するDESCryptoServiceProviderオブジェクト</param>
			/// <returns>暗号化された文字列</returns>
			private static string EncryptBytes(byte[] bytesIn,
				DESCryptoServiceProvider des)
			{
				MemoryStream msOut;
				byte[] bytesOut;
				using (msOut = new MemoryStream())
				using (ICryptoTransform desdecrypt = des.CreateEncryptor())
				{
					using (CryptoStream cs = new CryptoStream(msOut, desdecrypt, CryptoStreamMode.Write))
					{
						cs.Write(bytesIn, 0, bytesIn.Length);
						// FlushFinalBlock writes the padded last block. Without it the output
						// would be missing its final block.
						cs.FlushFinalBlock();
					}
					// ToArray still works after the CryptoStream has closed the MemoryStream,
					// which is why it can be read here.
					bytesOut = msOut.ToArray();
				}
				return Convert.ToBase64String(bytesOut);
			}

			/// <summary>
			/// DES共通鍵暗号方式で暗号化された文字列を復号化する
			/// </summary>
			/// <param name="text">暗号化された文字列</param>
			/// <returns>復号化された文字列</returns>
			public static string DecryptString(string text, string key)
			{
				using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
				{
					//共有キーと初期化ベクタを決定
					//鍵は、必ず8バイトになるようにする
					//IVは、必ず8バイト以上になるようにする
					byte[] keyTmp = System.Text.Encoding.UTF8.GetBytes(key);
					des.Key = ResizeBytesArray(keyTmp, des.Key.Length);
					des.IV = ResizeBytesArray(keyTmp, des.IV.Length);
					try
					{
						//Base64で暗号化された文字列をバイト配列に戻す
						byte[] bytesIn = System.Convert.FromBase64String(text);
						using (MemoryStream msIn = new MemoryStream(bytesIn))
						{
							return DecryptFromStream(des, msIn);
						}
					}
					catch (ArgumentException)
					{
						//受け取った引数を複号化できない
						throw new CryptographicException();
					}
				}
			}

			/// <summary>
			/// MemoryStreamにあるデータを復号化して、文字列として返す
			/// </summary>
			/// <param name="des">復号化に使用するDESCryptoServiceProvider</param>
			/// <param name="msIn">復号化するデータが入ったMemoryStream</param>
			/// <returns>復号化された文字列</returns>
			private static string DecryptFromStream(DESCryptoServiceProvider des,
				MemoryStream msIn)
			{
				string text;
				using (ICryptoTransform desdecrypt = des.CreateDecryptor())
				using (CryptoStream cs = new CryptoStream(msIn, desdecrypt, CryptoStreamMode.Read))
				using (StreamReader sr = new StreamReader(cs, System.Text.Encoding.UTF8))
				{
					// The decrypted bytes are read as UTF-8, which matches the encoding
					// EncryptString used.
					text = sr.ReadToEnd();
				}
				return text;
			}

			/// <summary>
			/// Fits the bytes to newSize. Shorter input is copied and padded with zeros. Longer
			/// input is folded in by XOR, wrapping round: 10 bytes into 8 put bytes 0 to 7 in
			/// place, then XOR byte 8 into slot 0 and byte 9 into slot 1.
			/// </summary>
			private static byte[] ResizeBytesArray(byte[] bytes, int newSize)
			{
				byte[] newBytes = new byte[newSize];
				if (bytes.Length <= newSize)
				{
					//新しいバイト配列のほうが大きいときは、後ろに0が入った配列にする
					for (int i = 0; i < bytes.Length; i++)
					{
						newBytes[i] = bytes[i];
					}
				}
				else
				{
					//新しいバイト配列のほうが小さいときは、XORして詰める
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
}
