using System.Collections.Generic;

using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Interfaces;

using Microsoft.Win32;

namespace Lannetra.Components.MailOld.Helper
{
    public class MailAccountRegistrySaver : IMailAccountSaver
    {
        private readonly RegistryKey _accountsKey;

        /// <summary>
        /// Creates IMailAccount save instance
        /// </summary>
        /// <param name="path">registry path</param>
        /// <param name="subfolder">seed folder to keep accounts seperate </param>
        public MailAccountRegistrySaver(RegistryKey path, string subfolder = null)
        {
            // Creates the keys when they are missing; with a subfolder, accounts are kept separate
            // under that subkey.
            _accountsKey = path.CreateSubKey("MailAccounts");

            if (!string.IsNullOrEmpty(subfolder))
            {
                _accountsKey = _accountsKey?.CreateSubKey(subfolder);
            }
        }

        /// <summary>
        /// Loads all accounts from the save location (incl. passwords)
        /// </summary>
        /// <param name="passwordSaver">IPasswordSaver to be used</param>
        /// <returns>All accounts saved at the save location</returns>
        public List<MailAccount> GetAccountList(IPasswordSaver passwordSaver)
        {
            var allAccounts = new List<MailAccount>();

            var accountNames = _accountsKey.GetSubKeyNames();
            foreach (string keyName in accountNames)
            {
                MailAccount account = GetMailAccount(keyName, passwordSaver);
                allAccounts.Add(account);
            }

            return allAccounts;
        }

        public List<MailAccount> GetAccountListWithoutPasswords()
        {
            List<MailAccount> allAccounts = new List<MailAccount>();

            var accountNames = _accountsKey.GetSubKeyNames();
            foreach (string keyName in accountNames)
            {
                var account = GetMailAccountWithoutPassword(keyName);
                allAccounts.Add(account);
            }

            return allAccounts;
        }

        /// <summary>
        /// Get one IMailAccount save instance from the save location (incl. passwords)
        /// </summary>
        /// <param name="mailAddress">Mail email </param>
        /// <param name="passwordSaver">IPasswordSaver to be used</param>
        /// <returns>IMailAccount save instance</returns>
        public MailAccount GetMailAccount(string mailAddress, IPasswordSaver passwordSaver)
        {
            MailAccount account = GetMailAccountWithoutPassword(mailAddress);
            // OAuth2 accounts never read a stored password, so EncryptedPassword stays empty for
            // them.
            if (!account.IsOAuth2Activated)
            {
                //just read password when not OAuth2
                account.EncryptedPassword = passwordSaver.GetPassword(mailAddress);
            }

            return account;
        }

        public MailAccount GetMailAccountWithoutPassword(string mailAddress)
        {
            var accountNames = _accountsKey.GetSubKeyNames();
            foreach (string keyName in accountNames)
            {
                // Subkey names are the mail addresses; this match is case-sensitive, while the
                // registry itself is not.
                if (keyName == mailAddress)
                {
                    // The default is one value on the parent key, so only one account can be
                    // marked default at a time.
                    var saveDefaultAddress = (string)_accountsKey.GetValue("DefaultMailAccount");
                    RegistryKey account = _accountsKey.OpenSubKey(keyName);

                    return new MailAccount
                    {
                        MailAddress = keyName,
                        Alias = account?.GetValue("Alias")?.ToString() ?? keyName,
                        UserName = account?.GetValue("UserName")?.ToString(),
                        Provider = account?.GetValue("Provider")?.ToString(),
                        Server = account?.GetValue("Server")?.ToString(),
                        Port = account?.GetValue("Port")?.ToString(),
                        SecureMethod = account?.GetValue("Method")?.ToString(),
                        IsOAuth2Activated = account?.GetValue("OAuth2")?.ToString() == "1",
                        IsDefault = (saveDefaultAddress == keyName),
                    };
                }
            }

            throw new MailException(string.Format(MailMessages.mailaccount_load_failed, _accountsKey));
        }

        public bool SaveMailAccount(MailAccount account)
        {
            try
            {
                // Saving with IsDefault false does not clear an existing default entry.
                if (account.IsDefault)
                {
                    _accountsKey.SetValue("DefaultMailAccount", account.MailAddress);
                }

                var key = _accountsKey.CreateSubKey(account.MailAddress);

                key?.SetValue("Alias", account.Alias);
                key?.SetValue("UserName", account.UserName);
                key?.SetValue("Provider", account.Provider);
                key?.SetValue("Server", account.Server);
                key?.SetValue("Port", account.Port);
                key?.SetValue("Method", account.SecureMethod);

                key?.SetValue("OAuth2", account.IsOAuth2Activated ? "1" : "0");

                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes an account
        /// </summary>
        /// <param name="mailAddress">Email to delete</param>
        /// <returns>true, if delete was successfull</returns>
        public bool DeleteMailAccount(string mailAddress)
        {
            var accountNames = _accountsKey.GetSubKeyNames();
            foreach (string keyName in accountNames)
            {
                if (keyName == mailAddress)
                {
                    // DeleteSubKey throws if the account key has subkeys of its own.
                    _accountsKey.DeleteSubKey(keyName);
                    return true;
                }
            }

            return false;
        }
    }
}
