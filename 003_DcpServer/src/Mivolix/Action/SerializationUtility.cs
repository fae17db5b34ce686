/*
 * Helpers for hand-written XmlReader and XmlWriter serialization. They write booleans and Base64
 * blobs tagged with their length, read a blob back with a length check, and walk an element's
 * children by passing each child name to a registered handler.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;

namespace Mivolix.Action
{
    /// <summary>
    /// Base64 encode and decode utility class.
    /// </summary>
    internal static class SerializationUtility
    {
        public static void WriteBooleanElement(XmlWriter writer, string name, bool value)
        {
            writer.WriteStartElement(name);
            writer.WriteValue(value);
            writer.WriteEndElement();
        }

        public static void SkipElement(XmlReader reader)
        {
            reader.Skip();
        }

        public static void ParseTree(XmlReader reader, Dictionary<string, XmlElementFoundEventHandler> readerDictionary, string elementName)
        {
            // The depth of the parent's start element. Its end element sits at the same depth,
            // which is how the loop recognizes the end; the Read below moves to the first child.
            int currentDepth = reader.Depth;
            if (reader.IsEmptyElement)
            {
                // A self-closing element has no children and no separate end element.
                reader.Read();
                return;
            }
            reader.Read();

            while (true)
            {
                // Bail when back at the starting depth on this element's own end element, which
                // an element with no children reaches at once; the end element is consumed.
                if (currentDepth == reader.Depth && reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals(elementName))
                {
                    reader.ReadEndElement();
                    return;
                }

                // Each handler must move the reader past its own element, because the loop
                // advances only through handlers or Skip. Unregistered names, such as whitespace
                // nodes with an empty Name, are skipped.
                if (readerDictionary.ContainsKey(reader.Name))
                {
                    readerDictionary[reader.Name]();
                }
                else
                {
                    SerializationUtility.SkipElement(reader);
                }

                // Could have reached the EOF in the course of skipping elements
                // if we're very unlucky.  This could happen, for example, if we've 
                // reached our expected depth but the XML is invalid, and the last 
                // call to Skip() should have thrown but was stopped by the EOF.
                if (reader.EOF)
                {
                    return;
                }
            }
        }


        public static Byte[] ReadElementContentsAsBaseEncodedBinary(XmlReader reader, int byteCount)
        {
            System.Byte[] data;

            string base64String = reader.ReadElementContentAsString();
            data = System.Convert.FromBase64String(base64String);

            // The decoded length must equal byteCount, otherwise InvalidOperationException is
            // thrown; malformed Base64 already throws FormatException from Convert.
            if ((byteCount != data.Length))
            {
                throw new InvalidOperationException();
            }

            return data;
        }

        public static void WriteElementContentsAsBaseEncodedBinary(XmlWriter writer, string name, byte[] data)
        {
            writer.WriteStartElement(name);
            // The length goes into a bytecount attribute written with the invariant culture,
            // giving a reader the count that the length check in the reading method expects.
            writer.WriteAttributeString("bytecount", data.Length.ToString(CultureInfo.InvariantCulture));
            writer.WriteBase64(data, 0, data.Length);
            writer.WriteEndElement();
        }
    }
}
