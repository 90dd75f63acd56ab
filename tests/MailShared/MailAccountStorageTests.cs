using System;
using System.Collections.Generic;
using System.ComponentModel;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Xunit;

namespace Tests.MailShared
{
    public class MailAccountStorageTests : IDisposable
    {
        private readonly string _companyA = "A-" + Guid.NewGuid().ToString("N");
        private readonly string _companyB = "B-" + Guid.NewGuid().ToString("N");

        public void Dispose()
        {
            MailAccountStorage.SetCompanyId("", "");
            MailAccountStorage.UpdateList();
        }

        private static SmtpMailAccount Smtp(string address) => new SmtpMailAccount
        {
            MailAddress = address,
            Alias = "Buchhaltung",
            UserName = "user-" + address,
            EncryptedPassword = PasswordHelper.EncryptPassword("geheim"),
            Server = "smtp.example.org",
            Port = "587",
            SecureMethod = "STARTTLS"
        };

        [Fact]
        public void SavedAccountsComeBackAfterReloadWithTheirDefault()
        {
            MailAccountStorage.SetCompanyId(_companyA, "");
            var smtp = Smtp("anna@example.org");
            smtp.Provider = "mail.example.org";
            var oauth = new OAuthMailAccount { MailAddress = "ben@example.net", Alias = "Ben", UserName = "ben", IsDefault = true };
            MailAccountStorage.SaveAccounts(new List<IMailAccount> { smtp, oauth });

            MailAccountStorage.SetCompanyId(_companyA, "");
            MailAccountStorage.UpdateList();

            Assert.Equal(2, MailAccountStorage.AccountList.Count);
            var smtpBack = Assert.IsType<SmtpMailAccount>(MailAccountStorage.AccountList[0]);
            Assert.False(smtpBack.WasChanged(smtp));
            Assert.Equal("geheim", PasswordHelper.DecryptPassword(smtpBack.EncryptedPassword));
            var oauthBack = Assert.IsType<OAuthMailAccount>(MailAccountStorage.AccountList[1]);
            Assert.False(oauthBack.WasChanged(oauth));

            Assert.Same(oauthBack, MailAccountStorage.DefaultMailAccount);
            Assert.Same(smtpBack, MailAccountStorage.GetMailAccount(new MailAddress("Anna@Example.org")));
            Assert.Null(MailAccountStorage.GetMailAccount(new MailAddress("carl@example.org")));
        }

        [Fact]
        public void EachCompanyKeepsItsOwnAccounts()
        {
            MailAccountStorage.SetCompanyId(_companyA, "");
            MailAccountStorage.SaveAccounts(new List<IMailAccount> { Smtp("a@example.org") });

            MailAccountStorage.SetCompanyId(_companyB, "");
            MailAccountStorage.UpdateList();
            Assert.Empty(MailAccountStorage.AccountList);
            Assert.Null(MailAccountStorage.DefaultMailAccount);
            MailAccountStorage.SaveAccounts(new List<IMailAccount> { Smtp("b@example.org") });

            MailAccountStorage.SetCompanyId(_companyA, "");
            MailAccountStorage.UpdateList();
            Assert.Equal("a@example.org", Assert.Single(MailAccountStorage.AccountList).MailAddress);
        }

        [Fact]
        public void ChangingOnlyThePasswordIsReportedAsAChange()
        {
            var account = Smtp("anna@example.org");
            var backup = (IMailAccount)account.Clone();
            var changed = new List<string>();
            account.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            account.EncryptedPassword = PasswordHelper.EncryptPassword("neu");

            Assert.Equal(new[] { nameof(SmtpMailAccount.EncryptedPassword) }, changed);
            Assert.True(account.WasChanged(backup));
        }
    }
}
