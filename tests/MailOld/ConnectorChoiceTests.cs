using System.IO;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.MailOld;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Helper;
using Lannetra.Components.MailOld.Interfaces;
using Lannetra.Components.MailOld.Outlook;
using Lannetra.Components.MailOld.SimpleMapi;
using Lannetra.Components.MailOld.Smtp;
using Lannetra.Components.MailOld.Tb64;
using Microsoft.Win32;
using Xunit;

namespace Tests.MailOld
{
    /// <summary>
    /// GetDefaultConnetorAndLogin's order, and the error paths the routes rest on.
    /// </summary>
    public class ConnectorChoiceTests
    {
        private const string Options = @"Software\Tallatix\Tallatix\Optionen";
        private const string StopSwitch = "Lannetra.Components.MicrosoftGraph.StopSwitch";

        [Fact]
        public void ConnectorIsChosenInTheFactorysOrder()
        {
            using (var env = new MailOldEnvironment())
            {
                env.Set(Registry.CurrentUser, Options, "UseMsgExportFallback", "1");
                Assert.IsType<MsgExportConnector>(new MailFactory(MailConnectionTarget.ForceTb64).GetDefaultConnetorAndLogin(null));

                env.Set(Registry.CurrentUser, Options, "UseMsgExportFallback", "0");
                env.Set(Registry.CurrentUser, Options, "ForceSMapiFallback", "1");
                env.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows Messaging Subsystem", "MAPI", "1");
                Assert.IsType<SimpleMapiConnector>(new MailFactory().GetDefaultConnetorAndLogin(null));

                env.CreateKey(Registry.LocalMachine, @"SOFTWARE\Mozilla\Mozilla Thunderbird\115.3.1 (x64 de)");
                Assert.IsType<Tb64Connector>(new MailFactory().GetDefaultConnetorAndLogin(null));

                // Registry switches ignored: nothing usable is left.
                var error = Assert.Throws<MailException>(() => new MailFactory(MailConnectionTarget.DefaultAppIgnoreRegKeys).GetDefaultConnetorAndLogin("NOFALLBACKDIALOG"));
                Assert.Equal("Nicht unterstütztes E-Mail-Programm gefunden: ''", error.Message);
            }

            using (var env = new MailOldEnvironment())
            {
                env.HelpItems(StopSwitch);
                Assert.Equal(MailMessages.smtp_no_accounts, Assert.Throws<MailException>(() => new MailFactory(MailConnectionTarget.ForceSmtp).GetDefaultConnetorAndLogin(null)).Message);

                // SMTP preferred without an account falls back to Thunderbird over Simple MAPI.
                env.Set(Registry.CurrentUser, Options, "PrefereSmtp", "1");
                env.Set(Registry.LocalMachine, @"SOFTWARE\Microsoft\Windows Messaging Subsystem", "MAPI", "1");
                env.Set(Registry.LocalMachine, @"SOFTWARE\Clients\Mail\Mozilla Thunderbird", null, "Mozilla Thunderbird");
                env.Set(Registry.CurrentUser, @"SOFTWARE\Clients\Mail", null, "Mozilla Thunderbird");
                Assert.IsType<SimpleMapiConnector>(new MailFactory().GetDefaultConnetorAndLogin(null));

                MailAccountStorage.SaveAccounts(new Lannetra.Components.Mail.Shared.Interface.IMailAccount[] { new Lannetra.Components.Mail.Shared.Implementations.SmtpMailAccount { MailAddress = "buero@example.org", Server = "127.0.0.1", Port = "17503", IsDefault = true } });
                using (new SmtpTestServer(17503))
                using (var connector = new MailFactory().GetDefaultConnetorAndLogin(null))
                {
                    Assert.Equal(new[] { "buero@example.org" }, Assert.IsType<SmtpConnector>(connector).AvailableAccountNames);
                }
            }

            using (var env = new MailOldEnvironment())
            {
                // Outlook is the default but its profile has no account.
                env.HelpItems(StopSwitch);
                env.Outlook();
                var error = Assert.Throws<MailException>(() => new MailFactory().GetDefaultConnetorAndLogin(null));
                Assert.Equal("Default Mail Client 'Outlook' is not configured", error.Message);
            }
        }

        [Fact]
        public void OutlookRefusesAnUnknownSenderAndCountsEachConnectionOnce()
        {
            using (var env = new MailOldEnvironment())
            {
                env.HelpItems(StopSwitch);
                env.Outlook("buero@example.org");
                var factory = new MailFactory();
                var mail = (Lannetra.Components.Mail.Interfaces.IMailToSend)factory.GenerateMailObjectToSend("fremd@example.org", "anna@example.org", null, null, "x", "y", (string)null);
                var error = Assert.Throws<OutlookMailException>(() => factory.SendDirect(mail, false));
                Assert.Contains(string.Format(MailMessages.outlook_account_not_found, "fremd@example.org"), error.Message);

                // Without a registry profile the configuration check would open Outlook itself,
                // which it refuses while a connection is open.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office\16.0", false);
                var first = new OutlookMailConnector(null);
                first.Close();
                first.Dispose();
                using (new OutlookMailConnector(null))
                {
                    Assert.Equal(MailMessages.outlook_allready_in_use, Assert.Throws<OutlookMailException>(() => OutlookMailConnector.IsOutlookConfigured()).Message);
                }
                Assert.True(OutlookMailConnector.IsOutlookConfigured());
            }
        }

        [Fact]
        public void CsvSaverReadsBackWhatItWrote()
        {
            using (var env = new MailOldEnvironment())
            {
                var saver = new MailAccountCsvSaver(Path.Combine(env.Folder, "accounts.csv"));
                saver.SaveMailAccount(new MailAccount { Alias = "Büro", MailAddress = "buero@example.org", Server = "smtp.example.org", Port = "587", SecureMethod = "STARTTLS", EncryptedPassword = "geheim", IsDefault = true });

                var account = saver.GetMailAccountWithoutPassword("buero@example.org");

                Assert.Equal("STARTTLS", account.SecureMethod);
                Assert.Null(account.EncryptedPassword);
                Assert.True(account.IsDefault);
            }
        }
    }
}
