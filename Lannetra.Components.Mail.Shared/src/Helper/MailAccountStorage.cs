using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lannetra.Components.Mail.Shared.Helper
{
    /// <summary>
    /// The mail accounts (SMTP and OAuth) of the current company. Each company keeps its own file
    /// under the user's local application data; passwords are written as the accounts hold them,
    /// encrypted by PasswordHelper.
    /// </summary>
    public static class MailAccountStorage
    {
        private static string _companyId = "";

        /// <summary>
        /// The accounts as last read by UpdateList or written by SaveAccounts.
        /// </summary>
        public static List<IMailAccount> AccountList { get; private set; } = new List<IMailAccount>();

        public static IMailAccount DefaultMailAccount => AccountList.FirstOrDefault(acc => acc.IsDefault);

        /// <summary>
        /// Selects the company whose accounts UpdateList reads and SaveAccounts writes.
        /// </summary>
        public static void SetCompanyId(string companyId, string additionalEncryptionKey)
        {
            _companyId = companyId ?? "";
        }

        /// <summary>
        /// Reads the current company's accounts; a company without a file has none.
        /// </summary>
        public static void UpdateList()
        {
            var accounts = new List<IMailAccount>();
            if (File.Exists(FilePath))
            {
                foreach (JObject stored in JArray.Parse(File.ReadAllText(FilePath)))
                {
                    IMailAccount account = (string)stored["Type"] == "OAuth2" ? new OAuthMailAccount() : new SmtpMailAccount();
                    // The address goes first, so what its setter derives is replaced by the stored
                    // values below.
                    account.MailAddress = (string)stored["MailAddress"];
                    JsonConvert.PopulateObject(stored.ToString(), account);
                    accounts.Add(account);
                }
            }

            AccountList = accounts;
        }

        /// <summary>
        /// Replaces the current company's accounts with the given ones.
        /// </summary>
        public static void SaveAccounts(IEnumerable<IMailAccount> accounts)
        {
            var list = accounts.ToList();
            var stored = new JArray(list.Select(account =>
            {
                var json = JObject.FromObject(account);
                json.AddFirst(new JProperty("Type", account is OAuthMailAccount ? "OAuth2" : "SMTP"));
                return json;
            }));

            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, stored.ToString());
            AccountList = list;
        }

        /// <summary>
        /// The account whose address equals the given one, ignoring case; null when there is none.
        /// </summary>
        public static IMailAccount GetMailAccount(IMailAddress mailAddress)
        {
            return AccountList.FirstOrDefault(acc => string.Equals(acc.MailAddress, mailAddress?.Address, StringComparison.OrdinalIgnoreCase));
        }

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "Tallatix", "MailClient", _companyId, "MailAccounts.json");
    }
}
