/*
 * Saves, deletes and looks up MailAccount entries keyed by mail address. Lookups either leave
 * passwords out or fill them in through a given IPasswordSaver.
 */
namespace Lannetra.Components.MailOld.Interfaces
{
	using System.Collections.Generic;
	using Lannetra.Components.MailOld.Generic;

	public interface IMailAccountSaver
	{
		bool SaveMailAccount(MailAccount account);
		bool DeleteMailAccount(string mailAddress);
		MailAccount GetMailAccountWithoutPassword(string mailAddress);
		MailAccount GetMailAccount(string mailAddress, IPasswordSaver passwordSaver);
		List<MailAccount> GetAccountListWithoutPasswords();
		List<MailAccount> GetAccountList(IPasswordSaver passwordSaver);
	}
}
