using System;
using System.Collections.Generic;
using System.IO;
using GraphStandIn;
using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.MailSender.OAuth2;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Microsoft.Win32;

namespace Tests.Mail
{
    /// <summary>
    /// Each test: a folder of its own, a company of its own in MailAccountStorage; registry values,
    /// environment variables and the working folder it changes are put back afterwards.
    /// </summary>
    public abstract class MailTestBase : IDisposable
    {
        protected const string From = "anna@example.org";
        protected readonly string Folder = Path.Combine(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), "mail", Guid.NewGuid().ToString("N"));
        private readonly List<string> _registryKeys = new List<string>();
        private readonly List<(string key, string name)> _registryValues = new List<(string, string)>();
        private readonly Dictionary<string, string> _environment = new Dictionary<string, string>();
        private readonly string _currentDirectory = Environment.CurrentDirectory;
        protected SmtpTestServer Server;

        protected MailTestBase()
        {
            Directory.CreateDirectory(Folder);
            MailAccountStorage.SetCompanyId("mail-" + Guid.NewGuid().ToString("N"), "");
            MailAccountStorage.UpdateList();
        }

        public virtual void Dispose()
        {
            Server?.Dispose();
            foreach (var (key, name) in _registryValues)
                using (var k = Registry.CurrentUser.OpenSubKey(key, true))
                    k?.DeleteValue(name ?? "", false);
            foreach (var key in _registryKeys)
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            foreach (var pair in _environment)
                Environment.SetEnvironmentVariable(pair.Key, pair.Value);
            Environment.CurrentDirectory = _currentDirectory;
            MailAccountStorage.SetCompanyId("", "");
            MailAccountStorage.UpdateList();
        }

        /// <summary>Sets an HKCU value that is deleted after the test.</summary>
        protected void SetUserValue(string key, string name, string value)
        {
            _registryValues.Add((key, name));
            using (var k = Registry.CurrentUser.CreateSubKey(key))
                k.SetValue(name ?? "", value);
        }

        /// <summary>Creates an HKCU key that is deleted after the test.</summary>
        protected void CreateUserKey(string key)
        {
            _registryKeys.Add(key);
            Registry.CurrentUser.CreateSubKey(key).Dispose();
        }

        protected void SetEnvironment(string name, string value)
        {
            if (!_environment.ContainsKey(name))
                _environment[name] = Environment.GetEnvironmentVariable(name);
            Environment.SetEnvironmentVariable(name, value);
        }

        protected SmtpTestServer StartServer(int port) => Server = new SmtpTestServer(port, From, "geheim");

        /// <summary>Runs the test with the sign-in and Graph stand-ins in place of Microsoft's.</summary>
        protected void WithGraphStandIn(int port, Action<string> test)
        {
            var folder = Path.Combine(Folder, "graph");
            var credential = OAuth2MailSender.CredentialFunc;
            using (var graph = new GraphStandInServer(port, folder))
            {
                SetUserValue(@"SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "graphBaseUrl", graph.BaseUrl);
                SetUserValue(@"SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "clientId", "11111111-2222-3333-4444-555555555555");
                OAuth2MailSender.CredentialFunc = options => new StandInCredential(options.LoginHint);
                try
                {
                    test(folder);
                }
                finally
                {
                    OAuth2MailSender.CredentialFunc = credential;
                }
            }
        }

        protected void SaveAccounts(params IMailAccount[] accounts)
        {
            MailAccountStorage.SaveAccounts(accounts);
            MailAccountStorage.UpdateList();
        }

        protected static SmtpMailAccount SmtpAccount(int port, string password = "geheim", string secureMethod = "") =>
            new SmtpMailAccount
            {
                MailAddress = From,
                UserName = From,
                EncryptedPassword = PasswordHelper.EncryptPassword(password),
                Server = "127.0.0.1",
                Port = port.ToString(),
                SecureMethod = secureMethod,
                IsDefault = true
            };

        protected string AttachmentPath()
        {
            var file = Path.Combine(Folder, "Rechnung.txt");
            File.WriteAllText(file, "Rechnung 4711");
            return file;
        }

        /// <summary>The sample mail: two recipients and an attachment.</summary>
        protected MailMessage Message(string from, params string[] to) =>
            (MailMessage)new MailMessageFactory().GetMailMessage(from, to, null, null, "Rechnung 4711", "Guten Tag", null, new[] { AttachmentPath() });
    }
}
