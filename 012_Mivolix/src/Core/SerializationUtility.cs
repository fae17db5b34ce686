/*
 * Holds the XML helpers the settings classes share. ParseTree walks the children of one element
 * and gives each child whose name is in the caller's dictionary to that callback, skipping the
 * others. WriteBooleanElement writes a typed boolean value.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Net.Mail;

namespace Mivolix.Core
{
	internal static class SerializationUtility
	{
		/// <summary>
		/// Writes boolean element.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="name">The name.</param>
		/// <param name="value">if set to <c>true</c> [value].</param>
		public static void WriteBooleanElement(System.Xml.XmlWriter writer, string name, bool value)
		{
			writer.WriteStartElement(name);
			writer.WriteValue(value);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Skips the element.
		/// </summary>
		/// <param name="reader">The reader pointing to the element to be skiped.</param>
		public static void SkipElement(System.Xml.XmlReader reader)
		{
			reader.Skip();
		}

		/// <summary>
		/// Parses the tree.
		/// </summary>
		/// <param name="reader">The reader.</param>
		/// <param name="readerDictionary">The reader dictionary.</param>
		/// <param name="elementName">Element name.</param>
		public static void ParseTree(System.Xml.XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
		{
			// The depth of the start element is kept so the loop ends only at this element's own
			// end tag, not at a nested end tag with the same name.
			int depth = reader.Depth;
			if (reader.IsEmptyElement)
			{
				// A self-closing element has no children and no separate end element.
				reader.Read();
				return;
			}
			reader.Read();

			while (true)
			{
				// Stops at this element's own end element, which an element with no children reaches
				// at once. ReadEndElement consumes the closing tag and leaves the reader on the node
				// after it, ready for the caller.
				if (depth == reader.Depth && reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals(elementName))
				{
					reader.ReadEndElement();
					break;
				}

				// A callback must move the reader past its element; otherwise the loop only moves
				// forward when a name is not in the dictionary.
				if (readerDictionary.ContainsKey(reader.Name))
				{
					readerDictionary[reader.Name]();
				}
				else
				{
					SkipElement(reader);
				}

				if (reader.EOF)
				{
					break;
				}
			}
		}
	}
}
