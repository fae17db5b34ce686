/*
 * Joins a mail action's recipient addresses into one semicolon-terminated string, and rebuilds the
 * recipient list by splitting such a string; any exception is swallowed.
 */
using System.Text;
using Mivolix.DCPS.Mail;
using Mivolix.Mail;
using System;

namespace Mivolix.DocumentCapture.Action.Mail
{
	public class RecipientsConverter : ICustomPropertyConverter
	{
		public object GetPropertyValue(Mivolix.Action.IAction action)
		{
			try
			{
				StringBuilder strBuilder = new StringBuilder();
				MailActionImpl actionObj = (MailActionImpl)action;

				ContactInfo[] CouList = actionObj.GetRecipients();
				foreach (ContactInfo CouInfo in CouList)
				{
					if (!string.IsNullOrEmpty(CouInfo.MailAddress) && !CouInfo.MailAddress.EndsWith(";"))
					{
						strBuilder.Append(CouInfo.MailAddress+";");
					}
				}

				return strBuilder.ToString();
			}
			catch
			{
			}

			// Reached only when the try block throws, for example when action is not a
			// MailActionImpl.
			return null;
		}
		public void SetPropertyValue(Mivolix.Action.IAction action, object propertyValue)
		{
			try
			{
				MailActionImpl actionObj = (MailActionImpl)action;

				string inputStr = (string)propertyValue;

				string[] AddArry = inputStr.Split(';');
				
				// Clearing after the casts and split means a null or non-string value throws
				// first, leaving existing recipients untouched.
				actionObj.ClearRecipients();
				foreach (string TempStr in AddArry)
				{
					// For example, " a@x ;;b@y" yields two recipients, "a@x" and "b@y".
					string TrimStr = TempStr.Trim();
					if (!string.IsNullOrEmpty(TrimStr))
					{
						ContactInfo CouInfo = new ContactInfo();
						CouInfo.MailAddress = TrimStr;
						actionObj.AddRecipient(CouInfo);
					}
				}
			}
			catch
			{
			}
		}
	}
}
