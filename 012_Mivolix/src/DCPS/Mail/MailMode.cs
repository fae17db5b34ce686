/*
 * The way the account sends mail, stored by name in the account file's MailMode element. Mail is
 * sent through SMTP; MAPI is the value a stored name that cannot be parsed falls back to.
 */
using System;

namespace Mivolix.DCPS.Mail
{
	public enum MailMode
	{
		MAPI,
		SMTP,
	}
}
