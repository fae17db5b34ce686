/*
 * Collects the parts of one outgoing message: recipient addresses, attachment paths, sender,
 * subject and body. A subclass overrides Send to deliver it, since the base Send only throws.
 * Callers fill it through AddRecipient and AddAttachment, and the subclass reads the values back
 * through the enumerable properties.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Mivolix.DCPS.Mail
{
	internal class MailActionBase
	{
		#region Fields

		private List<string> recipients = new List<string>();
		private List<string> attachments = new List<string>();

		#endregion


		#region Public methods

		#region Recipients
		public void AddRecipient(string recipient)
		{
			recipients.Add(recipient);
		}
		#endregion

		#region Attachments
		public void AddAttachment(string file)
		{
			attachments.Add(file);
		}
		#endregion

		/// <summary>
		/// Yields items one at a time, so callers can read the list but cannot change it; adding a
		/// file while this is being enumerated makes the enumeration throw.
		/// </summary>
		public IEnumerable<string> Attachments
		{
			get
			{
				foreach (var item in attachments)
				{
					yield return item;
				}
			}
		}
		public IEnumerable<string> ToAddresses
		{
			get 
			{ 
				foreach(var item in recipients)
				{
					yield return item;
				}
			}
		}
		public String Subject { set; get; }
		public String Body { set; get; }

		/// <summary>
		/// get or set Sender information this part may include more information(address,Text)
		/// </summary>
		public string Sender{set;get;}

		public virtual void Send()
		{
			//the basic virtual method interface of the send action
			throw new NotImplementedException();
		}
		#endregion
	}
}
