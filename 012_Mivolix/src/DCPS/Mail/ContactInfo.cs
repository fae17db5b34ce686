/*
 * Holds one mail recipient and reads and writes it as XML, nested by MailActionSrvImpl under its
 * Recipients element. ReadXml expects the reader on a ContactInfo start element and consumes it
 * through its end tag. WriteXml writes only the child elements, so the caller must write the
 * enclosing ContactInfo element. Children are matched by name, so they may come in any order, and
 * unknown children are skipped.
 */
using System;
using System.Collections.Generic;
using Mivolix.Core;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;

namespace Mivolix.DCPS.Mail
{
	public class ContactInfo : IXmlSerializable
	{
		#region Fields
		#endregion

		#region Public Members
		public string Name { get; set; }
		public Guid Id { get; set; }
		public string MailAddress { get; set; }


		#endregion
		#region Constructor
		public ContactInfo()
		{
			// A fresh Id per instance, replaced by ReadXml when the XML contains an Id element.
			Id = Guid.NewGuid();
		}
		
		#endregion


		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			Dictionary<string, XmlElementFoundEventHandler> readerDictionary = new Dictionary<string, XmlElementFoundEventHandler>();
			int version = 1000;
			readerDictionary.Add("Version",
							delegate()
							{
								version = reader.ReadElementContentAsInt();
							});

			readerDictionary.Add("Id",
							delegate()
							{
								this.Id = new Guid(reader.ReadElementContentAsString());
							});

			readerDictionary.Add("Name",
							delegate()
							{
								this.Name = reader.ReadElementContentAsString();
							});

			// An element missing from the XML leaves its property unchanged, so MailAddress stays
			// null when there is no MailAddress element.
			readerDictionary.Add("MailAddress",
							delegate()
							{
								this.MailAddress = reader.ReadElementContentAsString();
							});

			// Parse element
			SerializationUtility.ParseTree(reader, readerDictionary, "ContactInfo");
		}

		public void WriteXml(XmlWriter writer)
		{
			//This part is always same for all classes
			writer.WriteElementString("Version", "1000");
			writer.WriteElementString("Name", this.Name);
			writer.WriteElementString("Id", this.Id.ToString("D"));
			
			//This part is customized for each class
			writer.WriteElementString("MailAddress", this.MailAddress);

		}

		#endregion
	}
}
