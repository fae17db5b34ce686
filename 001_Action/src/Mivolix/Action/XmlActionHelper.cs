/*
 * XML helpers of the action settings files. Read walks the children of the action's root element
 * and hands each known element to its reader until the root's end tag, which it consumes, so the
 * serializer goes on after the root. WriteElement writes a Boolean as True/False, which
 * Boolean.Parse reads back. WriteCData writes a secret DES-encrypted under a key, in Base64 inside
 * a CDATA section, and ReadCData turns such an element back into the plain text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action
{
	/// <summary>
	/// 要素を読み込むデリゲート。リーダーは要素の開始タグにあり、要素を読み終えて返す。
	/// </summary>
	internal delegate void ElementReader();

	/// <summary>
	/// アクション設定XMLの読み書き
	/// </summary>
	internal static class XmlActionHelper
	{
		/// <summary>
		/// endNameの終了タグまで子要素を読み込む。知らない要素は読み飛ばす。
		/// </summary>
		public static void Read(XmlReader reader, Dictionary<string, ElementReader> readFuncs, string endName)
		{
			if (reader.IsEmptyElement) {
				reader.Read();
				return;
			}
			reader.Read();
			while (!reader.EOF) {
				ElementReader readFunc;
				if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == endName) {
					reader.ReadEndElement();
					return;
				} else if (reader.NodeType != XmlNodeType.Element) {
					reader.Read();
				} else if (readFuncs.TryGetValue(reader.LocalName, out readFunc)) {
					readFunc();
				} else {
					reader.Skip();
				}
			}
		}

		/// <summary>
		/// Boolean値の要素を書き込む
		/// </summary>
		public static void WriteElement(XmlWriter writer, string name, bool value)
		{
			writer.WriteElementString(name, value.ToString());
		}

		/// <summary>
		/// 値をkeyで暗号化してCDATAの要素として書き込む
		/// </summary>
		public static void WriteCData(this XmlWriter writer, string name, string value, string key)
		{
			using (DESCryptoServiceProvider des = CreateDes(key))
			using (ICryptoTransform transform = des.CreateEncryptor()) {
				byte[] bytes = Encoding.UTF8.GetBytes(value ?? String.Empty);
				writer.WriteStartElement(name);
				writer.WriteCData(Convert.ToBase64String(transform.TransformFinalBlock(bytes, 0, bytes.Length)));
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// WriteCDataで書き込んだ要素を読み込み、keyで復号する
		/// </summary>
		public static string ReadCData(XmlReader reader, string key)
		{
			byte[] bytes = Convert.FromBase64String(reader.ReadElementString());
			using (DESCryptoServiceProvider des = CreateDes(key))
			using (ICryptoTransform transform = des.CreateDecryptor()) {
				return Encoding.UTF8.GetString(transform.TransformFinalBlock(bytes, 0, bytes.Length));
			}
		}

		/// <summary>
		/// keyのUTF-8バイト列を8バイトにXORで詰めて鍵と初期化ベクタにする
		/// </summary>
		static DESCryptoServiceProvider CreateDes(string key)
		{
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			byte[] keyBytes = new byte[8];
			byte[] source = Encoding.UTF8.GetBytes(key);
			for (int i = 0; i < source.Length; i++) {
				keyBytes[i % keyBytes.Length] ^= source[i];
			}
			des.Key = keyBytes;
			des.IV = keyBytes;
			return des;
		}
	}
}
