/*
 * Sends the message collected in MailActionBase through an SMTP server: one mail from Sender to
 * every recipient, with Subject, Body and each attachment file, on ServerAddress:Port, with SSL
 * when UseSSL is set and with the credentials when a user name is given. Failures propagate as
 * the SmtpException (or other exception) the framework throws.
 */
using System;
using System.Net;
using System.Net.Mail;

namespace Mivolix.DCPS.Mail
{
	internal class SmtpMailAction : MailActionBase
	{
		public string ServerAddress { get; set; }
		public int Port { get; set; }
		public bool UseSSL { get; set; }
		public string UserName { get; set; }
		public string Password { get; set; }

		public override void Send()
		{
			using (MailMessage message = new MailMessage())
			{
				message.From = new MailAddress(this.Sender);
				foreach (string address in this.ToAddresses)
				{
					message.To.Add(address);
				}
				message.Subject = this.Subject;
				message.Body = this.Body;
				foreach (string file in this.Attachments)
				{
					message.Attachments.Add(new Attachment(file));
				}

				using (SmtpClient client = new SmtpClient(this.ServerAddress, this.Port))
				{
					client.EnableSsl = this.UseSSL;
					if (!string.IsNullOrEmpty(this.UserName))
					{
						client.Credentials = new NetworkCredential(this.UserName, this.Password);
					}
					client.Send(message);
				}
			}
		}
	}
}
