using System.Collections.Generic;
using System.Linq;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.MailOld.Generic;

namespace Lannetra.Components.MailOld.Smtp
{
    /// <summary>
    /// Die E-Mail-Konten der alten Schnittstelle. Sie liegen im selben Speicher je Firma wie die der
    /// neuen Mail-Komponente (MailAccountStorage), sodass beide dieselben Konten sehen.
    /// </summary>
    public static class SmtpSettingsStorage
    {
        public static List<MailAccount> AccountList { get; set; } = new List<MailAccount>();

        public static MailAccount SelectedAccount { get; set; }

        /// <summary>
        /// Adresse des Standardkontos, ein leerer Text wenn es keines gibt.
        /// </summary>
        public static string DefaultMailAccount => AccountList.FirstOrDefault(acc => acc.IsDefault)?.MailAddress ?? "";

        public static void SetCompanyId(string companyId, string additionalEncryptionKey)
        {
            MailAccountStorage.SetCompanyId(companyId, additionalEncryptionKey);
        }

        /// <summary>
        /// Liest die gespeicherten Konten neu ein.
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
        /// Speichert AccountList; Konten mit aktivem OAuth2 werden als OAuth2-Konten gespeichert.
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
