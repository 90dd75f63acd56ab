using System.Collections.Generic;
using System.Linq;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.MailOld.Generic;

namespace Lannetra.Components.MailOld.Smtp
{
    /// <summary>
    /// The mail accounts of the old interface. They are kept in the same per-company storage as those of the
    /// new mail component (MailAccountStorage), so both see the same accounts.
    /// </summary>
    public static class SmtpSettingsStorage
    {
        public static List<MailAccount> AccountList { get; set; } = new List<MailAccount>();

        public static MailAccount SelectedAccount { get; set; }

        /// <summary>
        /// Address of the default account, an empty string if there is none.
        /// </summary>
        public static string DefaultMailAccount => AccountList.FirstOrDefault(acc => acc.IsDefault)?.MailAddress ?? "";

        public static void SetCompanyId(string companyId, string additionalEncryptionKey)
        {
            MailAccountStorage.SetCompanyId(companyId, additionalEncryptionKey);
        }

        /// <summary>
        /// Reloads the saved accounts.
        /// </summary>
        public static void UpdateList()
        {
            MailAccountStorage.UpdateList();
            AccountList = MailAccountStorage.AccountList.Select(account =>
            {
                var mailAccount = new MailAccount
                {
                    Alias = account.Alias,
                    MailAddress = account.MailAddress,
                    UserName = account.UserName,
                    IsDefault = account.IsDefault,
                    IsOAuth2Activated = account is OAuthMailAccount,
                    IsOAuth2Available = account is OAuthMailAccount
                };
                if (account is SmtpMailAccount smtpAccount)
                {
                    mailAccount.EncryptedPassword = smtpAccount.EncryptedPassword;
                    mailAccount.Provider = smtpAccount.Provider;
                    mailAccount.Server = smtpAccount.Server;
                    mailAccount.Port = smtpAccount.Port;
                    mailAccount.SecureMethod = smtpAccount.SecureMethod;
                }
                return mailAccount;
            }).ToList();
        }

        /// <summary>
        /// Saves AccountList; accounts with OAuth2 activated are saved as OAuth2 accounts.
        /// </summary>
        public static void SaveList()
        {
            MailAccountStorage.SaveAccounts(AccountList.Select(account => account.IsOAuth2Activated
                ? (Mail.Shared.Interface.IMailAccount)new OAuthMailAccount
                {
                    MailAddress = account.MailAddress,
                    Alias = account.Alias,
                    UserName = account.UserName,
                    IsDefault = account.IsDefault
                }
                : new SmtpMailAccount
                {
                    MailAddress = account.MailAddress,
                    Alias = account.Alias,
                    UserName = account.UserName,
                    EncryptedPassword = account.EncryptedPassword,
                    Provider = account.Provider,
                    Server = account.Server,
                    Port = account.Port,
                    SecureMethod = account.SecureMethod,
                    IsDefault = account.IsDefault
                }));
        }
    }
}
