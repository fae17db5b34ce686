/*
 * Holds the account used for sending mail (SMTP server, port, SSL, sender, credentials and MAPI
 * options) and stores it as XML, which LoadAccountSetting reads from the account file. The
 * password is written encrypted through KeyUtility with the current key sequence. On read it is
 * decrypted with the sequence that matches the stored Version, so files in either format still
 * load. ReadXml matches children by name and skips any it does not know.
 */
using System;
using System.Collections.Generic;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;
using Mivolix.Core;
using System.Security.Cryptography;

namespace Mivolix.DCPS.Mail
{
	public class MailAccountSetting : IXmlSerializable
	{
		/// <summary>
		/// Used for files whose Version is 1.01, which WriteXml always writes.
		/// </summary>
		private const string SEQUENCE2 = "<ACCOUNT_PASSWORD_KEY_V2>";
		/// <summary>
		/// Used for every other Version, including files with no Version element or an unparsable
		/// one.
		/// </summary>
		private const string SEQUENCE = "<ACCOUNT_PASSWORD_KEY_V1>";

		public MailAccountSetting()
		{
			// Port 25 applies when the XML has no SmtpPort element.
			SmtpPort = 25;
		}

		/// <summary>
		/// Gets or sets the name of the MAPI profile.
		/// </summary>
		/// <value>The name of the MAPI profile.</value>
		public string MapiProfileName { get; set; }
		
		/// <summary>
		/// Gets or sets the name or IP address of the SMTP server.
		/// </summary>
		/// <value>The SMTP server.</value>
		public string SmtpServer { get; set; }

		public bool EnableSsl { get; set; }

		public string FromAddress { get; set; }

		/// <summary>
		/// Gets or sets the email mode.
		/// </summary>
		/// <value>The mode.</value>
		public MailMode Mode { get; set; }

		/// <summary>
		/// Gets or sets the smtp port.
		/// </summary>
		/// <value>The smtp port.</value>
		public int SmtpPort { get; set; }
		
		/// <summary>
		/// Gets or sets the name of the authentifiaction user.
		/// </summary>
		/// <value>The name of the authentifiaction user.</value>
		public string AuthentificationUserName { get; set; }

		/// <summary>
		/// Gets or sets the authentifiaction password.
		/// </summary>
		/// <value>The authentifiaction password.</value>
		public string AuthentificationPassword { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use the MAPI dialog.
		/// </summary>
		public bool UseMapiDialog { get; set; }


		#region IXmlSerializable Members

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			Dictionary<string, XmlElementFoundEventHandler> readerDictionary = new Dictionary<string, XmlElementFoundEventHandler>();
			// Defaults to 1.0, so a file without a Version element, or with version text that
			// fails to parse, is decrypted with SEQUENCE.
			Version ver = new Version("1.0");

			readerDictionary.Add("Version",
							delegate()
							{
								try
								{
									// A parse failure is ignored, and ver keeps its earlier value.
									ver = new Version(reader.ReadElementContentAsString());
								}
								catch (Exception)
								{
								}
								
							});

			readerDictionary.Add("SmtpServer",
							delegate()
							{
								this.SmtpServer = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("MapiProfileName",
							delegate()
							{
								this.MapiProfileName = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("FromAddress",
							delegate()
							{
								this.FromAddress = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("AuthentificationUserName",
							delegate()
							{
								this.AuthentificationUserName = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("AuthentificationPassword",
							delegate()
							{
								// The choice of key depends on ver, so decryption is right only
								// when Version comes before AuthentificationPassword in the file;
								// WriteXml writes Version first.
								this.AuthentificationPassword = reader.ReadElementContentAsString();
								// An empty password is kept empty and is never passed to
								// decryption.
								if (AuthentificationPassword.Length > 0)
								{
									// A CryptographicException leaves the password as the raw text
									// read from the file; any other exception propagates.
									try
									{
                                        Version ver1 = new Version("1.01");
										// Version equality compares every part. "1.01" parses as
										// major 1, minor 1, so a stored "1.1" also matches, while
										// "1.01.0" does not because its build part is 0 rather
										// than unset.
										if (ver == ver1)
											this.AuthentificationPassword = KeyUtility.DecryptString(this.AuthentificationPassword, SEQUENCE2);
										else
											this.AuthentificationPassword = KeyUtility.DecryptString(this.AuthentificationPassword, SEQUENCE);
									}
									catch (CryptographicException)
									{
									}
								}
							});

			readerDictionary.Add("SmtpPort",
							delegate()
							{
								this.SmtpPort = reader.ReadElementContentAsInt();
							});

			// The element name is EnableSSL, matching what WriteXml writes, not the property's
			// spelling.
			readerDictionary.Add("EnableSSL",
							delegate()
							{
								this.EnableSsl = reader.ReadElementContentAsBoolean();
							});

			readerDictionary.Add("MailMode",
							delegate()
							{
								try
								{
									// Enum.Parse is case-sensitive here. An unknown or empty name
									// throws ArgumentException, and the mode falls back to MAPI.
									this.Mode = (MailMode)Enum.Parse(typeof(MailMode), reader.ReadElementContentAsString());
								}
								catch (ArgumentException)
								{
									this.Mode = MailMode.MAPI;
								}
							});

			readerDictionary.Add("UseMapiDialog",
							delegate()
							{
								this.UseMapiDialog = reader.ReadElementContentAsBoolean();
							});

			// Parse element
			SerializationUtility.ParseTree(reader, readerDictionary, "MailAccountSetting");
		}

		public void WriteXml(XmlWriter writer)
		{
			// Always writes 1.01, so ReadXml picks SEQUENCE2 for the password written below.
			writer.WriteElementString("Version", "1.01");
			writer.WriteElementString("SmtpServer", this.SmtpServer);
			writer.WriteElementString("MapiProfileName", this.MapiProfileName);
			writer.WriteElementString("AuthentificationUserName", this.AuthentificationUserName);

		    // The password goes through KeyUtility with SEQUENCE2, the same sequence ReadXml uses
		    // when Version is 1.01.
		    KeyUtility.WriteEncodeTextToXml(writer, "AuthentificationPassword", AuthentificationPassword, SEQUENCE2);
			
			writer.WriteElementString("FromAddress", this.FromAddress);
			writer.WriteElementString("SmtpPort", this.SmtpPort.ToString(CultureInfo.InvariantCulture));
			SerializationUtility.WriteBooleanElement(writer,"EnableSSL", this.EnableSsl);
			writer.WriteElementString("MailMode", this.Mode.ToString());
			SerializationUtility.WriteBooleanElement(writer, "UseMapiDialog", this.UseMapiDialog);
		}

		#endregion
	}
}
