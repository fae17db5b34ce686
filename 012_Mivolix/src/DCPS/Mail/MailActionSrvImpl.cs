/*
 * Runs the mail step. DoAction loads the stored account when none is set, refuses an empty or
 * sample SMTP server, and checks the total attachment size. It then copies the settings,
 * recipients and files into an SmtpMailAction and sends the message, wrapping send failures in
 * ActionException with the generic send-error message. Recipients and files must be added with
 * AddRecipient and AddFile before DoAction runs. The object reads and writes its own settings as
 * XML through IXmlSerializable, which Save uses; the account and the queued files are not part of
 * that XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml;
using Mivolix.Action;
using Resources = MailAction.Properties.Resources;
using Mivolix.Core;
using System.Net.Mail;

namespace Mivolix.DCPS.Mail
{
	/// <summary>
	/// Implementation of IMailAction
	/// </summary>
	[XmlRoot("MailAction")]
	public class MailActionSrvImpl : IAction, IXmlSerializable
	{
		#region Fields

		#region InterFace Definited
		/// <summary>
		/// Files queued by AddFile. Only their FileName is used, both for the size check and as
		/// attachment paths.
		/// </summary>
		List<IFileInfo> sendFiles = new List<IFileInfo>();
		/// <summary>
		/// Replaced by a new list when ReadXml finds a non-empty Recipients element.
		/// </summary>
		List<ContactInfo> recipients= new List<ContactInfo>();
		#endregion

		#region custom number added for Mail Action
		private ProgressChangedEventHandler progressChanged;
		#endregion
		#endregion

		#region Public Members
		public MailAccountSetting Setting { get; set; }
		public string Subject { get; set; }
		public string Body { get; set; }
		/// <summary>
		/// Limit in kilobytes (units of 1024 bytes), compared by ValidateFileSize with the summed
		/// file lengths.
		/// </summary>
		public int MaxTotalFileSize { get; set; }
		public bool UseFileSizeLimitation { get; set; }
		public bool DoNotGenerateException { get; set; }
		#endregion
		#region Constructor

		/// <summary>
		/// Each instance gets a fresh Id, which ReadXml replaces when the XML has an Id element.
		/// The size limit is on by default at 5000 KB.
		/// </summary>
		public MailActionSrvImpl()
		{
			this.Id = Guid.NewGuid();
			this.UseFileSizeLimitation = true;
			this.MaxTotalFileSize = 5000;
		}

		#endregion



		#region Methods

		public ContactInfo[] GetRecipients()
		{
			return recipients.ToArray();
		}

		
		/// <summary>
		/// Returns null only when the account file does not exist. XmlSerializer calls
		/// MailAccountSetting.ReadXml, and a file that exists but cannot be deserialized lets the
		/// serializer's exception propagate.
		/// </summary>
		public static MailAccountSetting LoadAccountSetting()
		{
			// Try to read the existing email account data
			if (File.Exists(MailEnvironment.AccountFile))
			{
				using (StreamReader reader = new StreamReader(MailEnvironment.AccountFile))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(MailAccountSetting));
					return (MailAccountSetting)serializer.Deserialize(reader);
				}
			}
			else
				return null;
		}

		/// <summary>
		/// Validates the file size.
		/// </summary>
		private void ValidateFileSize()
		{
			// Do not encode if file-size limitation is off
			if (UseFileSizeLimitation == false)
				return;

			// Byte lengths are summed in a long so that several large files cannot overflow. A
			// queued file that no longer exists makes FileInfo.Length throw FileNotFoundException.
			long totalLen = 0;
			foreach (IFileInfo entry in sendFiles)
			{
				FileInfo finfo = new FileInfo(entry.FileName);
				totalLen += finfo.Length;
			}

			// Integer division truncates. With the default 5000, a total of 5,120,999 bytes gives
			// 5000 and passes, while 5,121,024 bytes gives 5001 and throws.
			if ((totalLen / 1024) > MaxTotalFileSize)
			{
				Debug.WriteLine("Size Exceeds:" + (totalLen / 1024).ToString() + " " + this.MaxTotalFileSize.ToString());
				throw new ActionException(Resources.Message_EmailSendError);
			}
		}

		private void Send()
		{
			//update the Smtp sending method
			DoSendAsSmtp();
		}

		/// <summary>
		/// Only each contact's mail address is passed on; contact names are dropped.
		/// </summary>
		private void UpdateRecipients(MailActionBase mailAction)
		{
			foreach (ContactInfo item in this.recipients)
			{
				mailAction.AddRecipient(item.MailAddress);
			}
		}
		private void UpdateAttachments(MailActionBase mab)
		{
			foreach (IFileInfo info in sendFiles)
			{
				mab.AddAttachment(info.FileName);
			}
		}
		private void DoSendAsSmtp()
		{
			try
			{
				// Every account value is read from Setting, so DoAction must have set Setting
				// before this runs.
				SmtpMailAction sma = new SmtpMailAction();
				sma.Sender = this.Setting.FromAddress;
				sma.Subject = this.Subject;
				// Turns the two characters backslash and n, as typed in settings text, into real
				// line breaks. A null Body throws here, and the general catch below reports it as
				// a send error.
				sma.Body = this.Body.Replace(@"\n", Environment.NewLine);
				sma.Password = this.Setting.AuthentificationPassword;
				sma.UserName = this.Setting.AuthentificationUserName;
				sma.UseSSL = this.Setting.EnableSsl;
				sma.Port = this.Setting.SmtpPort;
				sma.ServerAddress = this.Setting.SmtpServer;
				UpdateRecipients(sma);
				UpdateAttachments(sma);

				//Send Mail
				sma.Send();
			}
			catch (SmtpFailedRecipientException ex)
			{
				//SMTP server error
				throw new ActionException(Resources.Message_EmailSendError, ex);
			}
			catch (SmtpException ex)
			{
				//SMTP server error
				String strErrMsg = Resources.Message_EmailSendError;
				// When there is an inner exception, the ActionException carries that exception
				// rather than the SmtpException wrapping it.
				if (ex.InnerException != null)
				{
					throw new ActionException(strErrMsg, ex.InnerException);
				}
				else
				{
					throw new ActionException(strErrMsg, ex);
				}
			}
			catch (Exception ex)
			{
				// other error
				String strErrMsg = Resources.Message_EmailSendError;
				throw new ActionException(strErrMsg, ex);
			}
		}
		#endregion

		#region Public Members
		public void AddRecipient(ContactInfo ci)
		{
			this.recipients.Add(ci);
		}
		public void ClearRecipients()
		{
			this.recipients.Clear();
		}
		#endregion


		#region IMultiInstance Members

		public Guid Id { set; get; }
		#endregion


		#region IAction Members
		/// <summary>
		/// Do the action
		/// </summary>
		public void DoAction()
		{
			// The account file is read only when Setting has not been assigned; once loaded,
			// Setting is kept for later calls.
			if (Setting == null)
			{
				Setting = LoadAccountSetting();

				// Throw an exception if there is no email account data. In this case, an email subsititution error will occur.
				if (Setting == null)
				{
					throw new InvalidOperationException();
				}
			}
			//20130314 If the smtpServer is the example.com, not to do the post and connect
			if (string.IsNullOrEmpty(Setting.SmtpServer) ||
				Setting.SmtpServer.IndexOf(".example.com") >= 0)
			{
				// IndexOf is case-sensitive here, so "mail.example.com" is refused but
				// "MAIL.EXAMPLE.COM" is not. Both this check and the size check run before any
				// network access.
				throw new ActionException("Cannot connect to SMTP server.");
			}

			// The size check runs before Send, so an oversized set of files is refused without
			// contacting the server.
			ValidateFileSize();
			try
			{
				Send();
			}
			catch (NotSupportedException ex)
			{
				Debug.WriteLine(ex.Message);
			}
		}

		/// <summary>
		/// Adds the file.
		/// </summary>
		/// <param name="fileInfo">The file info.</param>
		public void AddFile(IFileInfo fileInfo)
		{
			// Files are only queued here; they are read when DoAction checks sizes and sends.
			sendFiles.Add(fileInfo);
		}

		/// <summary>
		/// Save to xml file.
		/// </summary>
		/// <param name="fileName">File name</param>
		/// <exception cref="IOException">Failure creating file.</exception>
		/// <exception cref="InvalidOperationException">Failure serializing object.</exception>
		public void Save(string fileName)
		{
			// Overwrites any existing file, since append is false, and writes UTF-8. XmlSerializer
			// calls WriteXml inside the MailAction root element named by XmlRoot.
			using (StreamWriter writer = new StreamWriter(fileName, false, Encoding.UTF8))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(MailActionSrvImpl));
				serializer.Serialize(writer, this);
			}
		}

		#endregion

		#region ICommonActionSetting Members

		public Guid TypeId
		{
			// A fixed identifier shared by every instance, unlike Id, which differs per instance.
			get { return new Guid("{317607E5-ACE0-4ae9-BEEB-9E92354FE17E}"); }
		}

		public string Name { set; get; }

		public bool UseManualSending { set; get; }
		#endregion

		#region IGenericAction Members

		public void SetParameter(string name, object value)
		{
			throw new NotImplementedException();
		}

		public bool Cancel()
		{
			throw new NotImplementedException();
		}
		#endregion

		#region IAction Members

		public event ProgressChangedEventHandler ProgressChanged
		{
			add { this.progressChanged += value; }
			remove { this.progressChanged -= value; }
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
								// Text that is not a GUID makes new Guid throw FormatException,
								// which ends the whole read.
								this.Id = new Guid(reader.ReadElementContentAsString());
							});

			readerDictionary.Add("Name",
							delegate()
							{
								this.Name = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("Subject",
							delegate()
							{
								this.Subject = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("Body",
							delegate()
							{
								this.Body = reader.ReadElementContentAsString();
							});

			readerDictionary.Add("MaxTotalFileSize",
							delegate()
							{
								this.MaxTotalFileSize = reader.ReadElementContentAsInt();
							});

			readerDictionary.Add("UseFileSizeLimitation",
						delegate()
						{
							this.UseFileSizeLimitation = reader.ReadElementContentAsBoolean();
						});

			readerDictionary.Add("UseManualSending",
						delegate()
						{
							this.UseManualSending = reader.ReadElementContentAsBoolean();
						});

			readerDictionary.Add("Recipients",
							delegate()
							{
								// The count attribute decides how many ContactInfo children are
								// read. A missing attribute makes int.Parse throw
								// ArgumentNullException.
								int count = int.Parse(reader.GetAttribute("count"), CultureInfo.InvariantCulture);
								// For an empty Recipients element the current list is kept, and
								// Skip below moves past the empty element.
								if (!reader.IsEmptyElement)
								{
									reader.ReadStartElement("Recipients");
									this.recipients = new List<ContactInfo>();
									for (int i = 0; i < count; i++)
									{
										ContactInfo newItem = new ContactInfo();
										// Each ContactInfo.ReadXml consumes one ContactInfo
										// element through its end tag, leaving the reader on the
										// next child.
										newItem.ReadXml(reader);
										this.recipients.Add(newItem);
									}
								}


								// After the loop the reader is on the Recipients end tag, and Skip
								// moves past it.
								SerializationUtility.SkipElement(reader);
							});

			// Parse element
			SerializationUtility.ParseTree(reader, readerDictionary, "MailAction");
		}

		public void WriteXml(XmlWriter writer)
		{
			// Elements are written in a fixed order, but ReadXml matches them by name, so their
			// order does not matter when reading.
			writer.WriteElementString("Version", "1000");
			writer.WriteElementString("Name", this.Name);
			writer.WriteElementString("Id", this.Id.ToString("D"));
			writer.WriteElementString("Subject", this.Subject);
			writer.WriteElementString("Body", this.Body);
			writer.WriteElementString("MaxTotalFileSize", this.MaxTotalFileSize.ToString(CultureInfo.InvariantCulture));

			SerializationUtility.WriteBooleanElement(writer, "UseFileSizeLimitation", this.UseFileSizeLimitation);
			SerializationUtility.WriteBooleanElement(writer, "UseManualSending", this.UseManualSending);

			writer.WriteStartElement("Recipients");
			// The count attribute tells ReadXml how many ContactInfo children to read.
			writer.WriteAttributeString("count", this.recipients.Count.ToString(CultureInfo.InvariantCulture));
			foreach (ContactInfo ci in this.recipients)
			{
				// The wrapper is written here because ContactInfo.WriteXml writes only child
				// elements. ContactInfo.ReadXml stops at this element's end tag.
				writer.WriteStartElement("ContactInfo");
				ci.WriteXml(writer);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		#endregion

	}
}
