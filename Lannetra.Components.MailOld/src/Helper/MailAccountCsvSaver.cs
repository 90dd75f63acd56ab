using System.Collections.Generic;
using System.IO;

using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Interfaces;

namespace Lannetra.Components.MailOld.Helper
{
    public class MailAccountCsvSaver : IMailAccountSaver
    {
        private readonly string _path;

        public MailAccountCsvSaver(string path)
        {
            _path = path;
        }

        /// <summary>
        /// Only lines with exactly 8 fields count; field 1 is the mail address used to look up the
        /// full record.
        /// </summary>
        public List<MailAccount> GetAccountListWithoutPasswords()
        {
            List<MailAccount> mailAccounts = new List<MailAccount>();

            if (File.Exists(_path))
            {
                using (StreamReader reader = new StreamReader(_path))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        string[] values = line.Split(';');
                        if (values.Length.Equals(8))
                        {
                            // Each account makes its own pass over the file, and duplicate
                            // addresses all return the first match.
                            mailAccounts.Add(GetMailAccountWithoutPassword(values[1]));
                        }
                    }
                }
            }

            return mailAccounts;
        }

        public List<MailAccount> GetAccountList(IPasswordSaver passwordSaver)
        {
            List<MailAccount> mailAccounts = new List<MailAccount>();

            if (File.Exists(_path))
            {
                using (StreamReader rdr = new StreamReader(_path))
                {
                    string line;
                    while ((line = rdr.ReadLine()) != null)
                    {
                        string[] values = line.Split(';');
                        if (values.Length.Equals(8))
                        {
                            mailAccounts.Add(GetMailAccount(values[1], passwordSaver));
                        }
                    }
                }
            }

            return mailAccounts;
        }

        public MailAccount GetMailAccount(string mailAddress, IPasswordSaver passwordSaver)
        {
            MailAccount account = GetMailAccountWithoutPassword(mailAddress);
            account.EncryptedPassword = passwordSaver.GetPassword(mailAddress);
            return account;
        }

        public bool DeleteMailAccount(string mailAddress)
        {
            List<MailAccount> accounts = GetAccountListWithoutPasswords();

            try
            {
                // The file is rebuilt by appending every account except the deleted one; if an
                // append fails partway, accounts are lost.
                File.Delete(_path);
            }
            catch
            {/*It is no error if there is no account file*/
            }

            foreach (MailAccount mailAccount in accounts)
            {
                if (mailAccount.MailAddress != mailAddress)
                {
                    SaveMailAccount(mailAccount);
                }
            }

            return true;
        }

        public MailAccount GetMailAccountWithoutPassword(string mailAddress)
        {

            // A missing file or missing address throws, unlike the list methods, which return an
            // empty list.
            if (!File.Exists(_path))
            {
                throw new MailException(string.Format(MailMessages.accountlist_file_not_found, _path));
            }
            else
            {
                using (StreamReader rdr = new StreamReader(_path))
                {
                    string line;
                    while ((line = rdr.ReadLine()) != null)
                    {
                        string[] values = line.Split(';');
                        if ((values.Length.Equals(8)) && values[1] == mailAddress)
                        {
                            // The 7th field holds SecureMethod, the password comes from the
                            // IPasswordSaver; bool.Parse throws on anything but True or False.
                            return
                                new MailAccount
                                {
                                    Alias = values[0],
                                    MailAddress = values[1],
                                    UserName = values[2],
                                    Provider = values[3],
                                    Server = values[4],
                                    Port = values[5],
                                    SecureMethod = values[6],
                                    IsDefault = bool.Parse(values[7]),
                                };
                        }
                    }

                    throw new MailException(string.Format(MailMessages.mailaccount_load_failed, _path));
                }
            }
        }

        public bool SaveMailAccount(MailAccount account)
        {
            // Appends without checking for an existing line, so saving again adds a duplicate.
            using (StreamWriter writer = new StreamWriter(_path, true))
            {
                writer.WriteLine($"{account.Alias};{account.MailAddress};{account.UserName};{account.Provider};{account.Server};{account.Port};{account.SecureMethod};{account.IsDefault}");
                return true;
            }
        }
    }
}
