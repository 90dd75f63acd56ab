using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.UI.ViewModel;
using Tests.Mail;
using Xunit;

namespace Tests.MailUI
{
    /// <summary>
    /// The account dialog's view models on a company of their own in MailAccountStorage.
    /// </summary>
    public class MailAccountConfigurationTests : IDisposable
    {
        public MailAccountConfigurationTests()
        {
            MailAccountStorage.SetCompanyId("mailui-" + Guid.NewGuid().ToString("N"), "");
            MailAccountStorage.UpdateList();
            MessageBox.Shown.Clear();
            MessageBox.Answer = null;
        }

        public void Dispose()
        {
            MailAccountStorage.SetCompanyId("", "");
            MailAccountStorage.UpdateList();
            MessageBox.Shown.Clear();
            MessageBox.Answer = null;
        }

        private static MailAccountConfigurationViewModel NewDialog() => new MailAccountConfigurationViewModel(type => null);

        private static BaseAccountViewModel AddSmtpAccount(MailAccountConfigurationViewModel dialog, string address, string provider = null)
        {
            dialog.AddMailAccountCommand.Execute(null);
            var accountViewModel = dialog.SelectedMailAccount;
            accountViewModel.SelectedSenderType = "SMTP";
            var account = (SmtpMailAccount)accountViewModel.Account;
            account.MailAddress = address;
            if (provider != null)
                account.Provider = provider;
            account.Server = "127.0.0.1";
            account.Port = "17425";
            account.SecureMethod = "";
            account.EncryptedPassword = PasswordHelper.EncryptPassword("geheim");
            return accountViewModel;
        }

        [Fact]
        public void AccountAddedSavedEditedAndFoundAgain()
        {
            var dialog = NewDialog();
            Assert.Empty(dialog.MailAccounts);
            var accountViewModel = AddSmtpAccount(dialog, "info@example.org");
            Assert.True(accountViewModel.SaveAccountCommand.CanExecute(null));
            accountViewModel.SaveAccountCommand.Execute(null);
            Assert.False(accountViewModel.IsIncomplete);
            Assert.False(accountViewModel.SaveAccountCommand.CanExecute(null));

            MailAccountStorage.UpdateList();
            var stored = Assert.IsType<SmtpMailAccount>(Assert.Single(MailAccountStorage.AccountList));
            Assert.Equal("info@example.org", stored.MailAddress);
            Assert.Equal("example.org", stored.Provider);
            Assert.Equal("geheim", PasswordHelper.DecryptPassword(stored.EncryptedPassword));
            Assert.True(stored.IsDefault);          // the first account becomes the default
            Assert.False(stored.IsIncomplete);

            // Opened again: the account is listed; a change of the port is saved.
            dialog = NewDialog();
            accountViewModel = Assert.Single(dialog.MailAccounts);
            accountViewModel.OnSelected();
            dialog.SelectedMailAccount = accountViewModel;
            ((SmtpMailAccount)accountViewModel.Account).Port = "587";
            accountViewModel.SaveAccountCommand.Execute(null);
            MailAccountStorage.UpdateList();
            Assert.Equal("587", ((SmtpMailAccount)MailAccountStorage.GetMailAccount(new MailAddress("info@example.org"))).Port);
        }

        [Fact]
        public void RollbackAndUnsavedChangesOnClosing()
        {
            var dialog = NewDialog();
            var accountViewModel = AddSmtpAccount(dialog, "info@example.org");
            accountViewModel.SaveAccountCommand.Execute(null);

            ((SmtpMailAccount)accountViewModel.Account).Server = "smtp.example.org";
            Assert.True(accountViewModel.RollbackCommand.CanExecute(null));
            accountViewModel.RollbackCommand.Execute(null);
            Assert.Equal("127.0.0.1", ((SmtpMailAccount)accountViewModel.Account).Server);
            Assert.False(accountViewModel.SaveAccountCommand.CanExecute(null));

            // Closing with a change: "No" discards it, "Yes" saves it.
            ((SmtpMailAccount)accountViewModel.Account).Server = "smtp.example.org";
            MessageBox.Answer = MessageBoxResult.No;
            dialog.AskForUnsavedChanges(dialog.SelectedMailAccount);
            Assert.Single(MessageBox.Shown);
            Assert.Equal("127.0.0.1", ((SmtpMailAccount)accountViewModel.Account).Server);

            ((SmtpMailAccount)accountViewModel.Account).Server = "smtp.example.org";
            MessageBox.Answer = MessageBoxResult.Yes;
            dialog.AskForUnsavedChanges(dialog.SelectedMailAccount);
            MailAccountStorage.UpdateList();
            Assert.Equal("smtp.example.org", ((SmtpMailAccount)MailAccountStorage.AccountList.Single()).Server);
        }

        [Fact]
        public void GoogleAccountsAreRefused()
        {
            var dialog = NewDialog();
            var smtp = AddSmtpAccount(dialog, "someone@googlemail.com");
            smtp.SaveAccountCommand.Execute(null);

            dialog = NewDialog();
            dialog.AddMailAccountCommand.Execute(null);
            var oauth = dialog.SelectedMailAccount;
            oauth.SelectedSenderType = "OAuth2";
            oauth.Account.MailAddress = "someone@gmail.com";
            oauth.SaveAccountCommand.Execute(null);

            Assert.Equal(2, MessageBox.Shown.Count(text => text.Contains("Googlemail")));
            Assert.True(smtp.IsIncomplete && oauth.IsIncomplete);
            MailAccountStorage.UpdateList();
            Assert.Empty(MailAccountStorage.AccountList);
        }

        [Fact]
        public void OnlyOneDefaultAccount()
        {
            var dialog = NewDialog();
            var first = AddSmtpAccount(dialog, "info@example.org");
            first.SaveAccountCommand.Execute(null);
            var second = AddSmtpAccount(dialog, "post@example.org");
            second.SaveAccountCommand.Execute(null);
            Assert.False(second.Account.IsDefault);
            Assert.True(second.IsDefaultEnabled);

            second.Account.IsDefault = true;
            Assert.False(first.Account.IsDefault);
            second.SaveAccountCommand.Execute(null);

            MailAccountStorage.UpdateList();
            Assert.Equal("post@example.org", MailAccountStorage.DefaultMailAccount.MailAddress);
        }
    

        [Fact]
        public async Task TestMailThroughTheSenderFunction()
        {
            using var server = new SmtpTestServer(17425, "info@example.org", "geheim");
            var dialog = new MailAccountConfigurationViewModel(MailSenderFactory.GetAsyncMailSender);
            var accountViewModel = AddSmtpAccount(dialog, "info@example.org");
            Assert.True(accountViewModel.SendTestMailCommand.CanExecute(null));
            accountViewModel.SaveAccountCommand.Execute(null);

            // What SendTestMailView sends for an SMTP account (the window itself needs WPF).
            await MailSenderFactory.GetAsyncMailSender(MailSenderType.UsernamePassword).SendMailAsync(new MailMessage
            {
                From = new MailAddress(accountViewModel.Account.MailAddress),
                To = new IMailAddress[] { new MailAddress("kunde@example.org") },
                Subject = "Testmail Tallatix Mail-Client",
                Message = "Das ist eine Testmail des Mail-Client von Tallatix"
            }, false);

            var mail = Assert.Single(server.Mails);
            Assert.Equal("info@example.org", mail.From);
            Assert.Equal("kunde@example.org", Assert.Single(mail.Recipients));
        }
    }
}
