/*
 * Gives the fixed path of the stored mail account file in the machine-wide common application data
 * folder, read by LoadAccountSetting.
 */
using System;
using System.IO;

namespace Mivolix.DCPS.Mail
{
	public static class MailEnvironment
	{
		/// <summary>
		/// Gets the name of the account file.
		/// </summary>
		/// <value>The name of the account file.</value>
		public static string AccountFile
		{
			get
			{
				return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Mivolix\\DCPS\\Services\\email.xml");
			}
		}
	}
}
