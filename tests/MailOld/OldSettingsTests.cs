using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Smtp;
using Lannetra.Components.MailOld.UserInterface.ViewModel;
using Microsoft.Win32;
using Xunit;

namespace Tests.MailOld
{
    /// <summary>
    /// What the old settings dialog saves and the client selection shows (their windows are WPF).
    /// </summary>
    public class OldSettingsTests
    {
        [Fact]
        public void SavedAccountsAreTheNewComponentsAccounts()
        {
            using (new MailOldEnvironment())
            {
                SmtpSettingsStorage.AccountList = new List<MailAccount>
                {
                    new MailAccount { MailAddress = "buero@example.org", Server = "smtp.example.org", Port = "587", SecureMethod = "STARTTLS", EncryptedPassword = "x1", IsDefault = true },
                    new MailAccount { MailAddress = "anna@outlook.example", IsOAuth2Activated = true }
                };
                SmtpSettingsStorage.SaveList();

                MailAccountStorage.UpdateList();
                var smtp = Assert.IsType<SmtpMailAccount>(MailAccountStorage.DefaultMailAccount);
                Assert.Equal("x1", smtp.EncryptedPassword);
                Assert.IsType<OAuthMailAccount>(MailAccountStorage.AccountList[1]);

                SmtpSettingsStorage.UpdateList();
                Assert.Equal("buero@example.org", SmtpSettingsStorage.DefaultMailAccount);
                Assert.Equal("STARTTLS", SmtpSettingsStorage.AccountList[0].SecureMethod);
                Assert.True(SmtpSettingsStorage.AccountList.Single(a => a.MailAddress == "anna@outlook.example").IsOAuth2Activated);
            }
        }

        [Fact]
        public void AccountDialogSavesAnAccountWithoutProvider()
        {
            using (new MailOldEnvironment())
            {
                var dialog = new MailAccountViewModel();
                dialog.AddMailAccount(new MailAccount { MailAddress = "buero@example.org", Server = "smtp.example.org", Port = "587" });
                var window = new Window();

                dialog.OkCommand.Execute(window);

                Assert.True(window.DialogResult);
                SmtpSettingsStorage.UpdateList();
                Assert.Equal("buero@example.org", SmtpSettingsStorage.DefaultMailAccount);
            }
        }

        [Fact]
        public void ClientSelectionShowsTheDefaultClient()
        {
            using (var env = new MailOldEnvironment())
            {
                Assert.False(new MailClientSelectionViewModel().MailClientEnabled);

                env.Set(Registry.LocalMachine, @"SOFTWARE\Clients\Mail\Mozilla Thunderbird", null, "Mozilla Thunderbird");
                Assert.Equal("Mozilla Thunderbird", new MailClientSelectionViewModel().DefaultMailClient);

                env.Outlook("buero@example.org");
                var selection = new MailClientSelectionViewModel();
                Assert.Equal("Microsoft Outlook", selection.DefaultMailClient);
                Assert.True(selection.MailClientEnabled);

                // The bound options report their change.
                var changed = new List<string>();
                ((INotifyPropertyChanged)selection).PropertyChanged += (s, e) => changed.Add(e.PropertyName);
                selection.SmtpChecked = true;
                Assert.Equal(new[] { nameof(selection.SmtpChecked) }, changed);
            }
        }
    }
}
