/*
 * Exposes the accounts held by MailAccountStorage in the older MailAccount shape and forwards
 * company setup to both the current and the old storage. Every read of AccountList builds new
 * objects, so editing them doesn't change stored accounts.
 */
using System;
using System.Collections.Generic;
using Lannetra.Components.Mail.Generic;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Smtp
{
	/// <summary>
	/// Statische Klasse um auf alle Mail Accounts zugreifen zu können
	/// </summary>
	[Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
	public static class SmtpSettingsStorage
	{
		/// <summary>
		/// Gets the mailaddress, which is used as default.
		/// </summary>
		/// <value>The default mailaddress.</value>
		public static string DefaultMailAccount
		{
			get
			{
				// An absent default account and one without an address both give an empty string,
				// never null.
				IMailAccount mailAccount = MailAccountStorage.DefaultMailAccount;

				if (mailAccount != null)
					return mailAccount.MailAddress ?? "";

				return "";
			}
		}

		/// <summary>
		/// Liefert alle gespeicherten Mail Accounts.
		/// </summary>
		public static List<MailAccount> AccountList => (MailAccountStorage.AccountList.ConvertAll(account =>
		{
			// OAuth accounts are matched first and get "N/A" for server and port, with no
			// password, provider or secure method; SMTP accounts copy all connection fields.
			switch (account)
			{
				case OAuthMailAccount oauthAccount:
					return new MailAccount
					{
						Alias = account.Alias,
						MailAddress = account.MailAddress,
						UserName = account.UserName,
						IsDefault = account.IsDefault,
						Server = "N/A",
						Port = "N/A"
					};
				case SmtpMailAccount smtpaccount:
					return new MailAccount
					{
						Alias = account.Alias,
						MailAddress = account.MailAddress,
						UserName = account.UserName,
						IsDefault = account.IsDefault,
						EncryptedPassword = smtpaccount.EncryptedPassword,
						Provider = smtpaccount.Provider,
						Server = smtpaccount.Server,
						Port = smtpaccount.Port,
						SecureMethod = smtpaccount.SecureMethod
					};
			}

			// Accounts of any other type become null entries, so the list keeps the storage's
			// count and order.
			return null;
		}));

		public static void SetCompanyId(string companyId, string additionalEncryptionKey)
		{
			// Both storages receive the same company id and key, the current one first.
			MailAccountStorage.SetCompanyId(companyId, additionalEncryptionKey);
			MailOld.Smtp.SmtpSettingsStorage.SetCompanyId(companyId, additionalEncryptionKey);
		}
	}
}
