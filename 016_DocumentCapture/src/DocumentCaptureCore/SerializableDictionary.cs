/*
 * A Dictionary that XmlSerializer can read and write. Each entry becomes an item element holding a
 * key element and a value element, and each key and value goes through its own XmlSerializer for
 * TKey or TValue. The serializer that calls WriteXml writes the wrapping element, while ReadXml
 * consumes that element itself, so reading and writing stay symmetric only through XmlSerializer.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DocumentCapture;

namespace DocumentCaptureCore
{
    /// <summary>
    /// Serialize Directory.
    /// </summary>
    /// <typeparam name="TKey"> Name. </typeparam>
    /// <typeparam name="TValue"> Value. </typeparam>
    [Serializable]
    [XmlRoot("dictionary")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Gets XmlSchema.
        /// </summary>
        /// <returns> always return null. </returns>
        public XmlSchema GetSchema()
        {
            // No schema is supplied.
            return null;
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        public SerializableDictionary()
            : base()
        {
        }
        /// <summary>
        /// Read xml.
        /// </summary>
        /// <param name="reader"> xml reader. </param>
        public void ReadXml(XmlReader reader)
        {
            // read the key type
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            
            // read the value type
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // start the outter/root element
            bool wasEmpty = reader.IsEmptyElement;
            // Moves past the wrapping start element; for an empty wrapper this single read
            // consumes the whole element.
            reader.Read();

            // return straight away if there is no data, i.e. it's an empty element
            if (wasEmpty)
            {
                // An empty wrapper adds nothing, and any entries already present are kept.
                return;
            }

            // while we're not at the end of the dictionary element
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                // start the item element
                reader.ReadStartElement("item");

                // read the key
                reader.ReadStartElement("key");
                // The reader must be positioned on the serialized key's root element, which is the
                // layout WriteXml produces.
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                // read the value
                reader.ReadStartElement("value");
                // A key that is already present, whether earlier in the XML or in the dictionary
                // before reading, makes Add throw ArgumentException.
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();

                // add the kvp to ourselves
                this.Add(key, value);

                // end the item element
                reader.ReadEndElement();

                // move to content
                reader.MoveToContent();
            }

            // read the outter/root end element
            reader.ReadEndElement();
        }
        /// <summary>
        /// Write XML.
        /// </summary>
        /// <param name="writer"> xml writer. </param>
        public void WriteXml(XmlWriter writer)
        {
            // write the key type
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));

            // write the value type
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));

            // go through each element in the dictionary
            // adding it to the xml
            foreach (TKey key in base.Keys)
            {
                // start the item element
                writer.WriteStartElement("item");

                // write the key
                writer.WriteStartElement("key");
                // Entries are written in the dictionary's enumeration order, inside the wrapping
                // element the caller has already opened.
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                // write the value
                writer.WriteStartElement("value");
                TValue value = base[key];
                valueSerializer.Serialize(writer, value);
                writer.WriteEndElement();

                // end the item element
                writer.WriteEndElement();
            }
        }
    }
}
