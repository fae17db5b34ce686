/*
 * The reading and writing helpers of the SharePoint settings file: flags are written only when set
 * and read back as booleans, the password is stored protected for the current user with the
 * platform's data protection and Base64-encoded, and ReadXmlElement walks the elements of the
 * settings file, handing each known one to its handler.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Mivolix.Action.SharePoint
{
	/// <summary>
	/// Extension methods of the settings file.
	/// </summary>
	internal static class XmlExtensions
	{
		/// <summary>
		/// True for the text true in any case; anything else is false.
		/// </summary>
		public static bool ToBoolean(this string value)
		{
			return string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Decodes a value written by WriteSecretData; an empty text gives an empty string.
		/// </summary>
		public static string ProtectedDataUnprotect(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return string.Empty;
			}

			byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser);
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>
		/// Writes the element only when the flag is set, so an absent element reads as false.
		/// </summary>
		public static void WriteNotDefaultValue(this XmlWriter writer, string name, bool value)
		{
			if (value)
			{
				writer.WriteElementString(name, XmlConvert.ToString(value));
			}
		}

		/// <summary>
		/// Writes the value protected and Base64-encoded when protect is true, as it is otherwise;
		/// a null or empty value is written as an empty element.
		/// </summary>
		public static void WriteSecretData(this XmlWriter writer, string name, string value, string protect)
		{
			if (string.IsNullOrEmpty(value))
			{
				writer.WriteElementString(name, string.Empty);
				return;
			}

			if (bool.Parse(protect))
			{
				value = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser));
			}

			writer.WriteElementString(name, value);
		}

		/// <summary>
		/// Reads the children of the current element up to its end tag named endName, calling the
		/// handler registered under each child's name with the reader on that child. A handler may
		/// leave the reader on the child, on its end tag, or past it.
		/// </summary>
		public static void ReadXmlElement(this XmlReader reader, Dictionary<string, ElementHandler> handlers, string endName)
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
				if (reader.NodeType == XmlNodeType.Element && reader.Depth == depth + 1 && handlers.TryGetValue(reader.LocalName, out handler))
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
	}
}
