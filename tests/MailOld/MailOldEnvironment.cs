using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.MailOld.Smtp;
using Microsoft.Win32;

namespace Tests.MailOld
{
    /// <summary>
    /// A machine for one test: registry values, help items, Outlook stand-in folder and mail
    /// accounts of its own, all taken back on Dispose.
    /// </summary>
    internal sealed class MailOldEnvironment : IDisposable
    {
        private readonly List<(RegistryKey Root, string Path)> _keys = new List<(RegistryKey, string)>();
        private readonly List<string> _variables = new List<string>();

        public MailOldEnvironment()
        {
            Folder = Path.Combine(Environment.GetEnvironmentVariable("TALLATIX_TEST_ROOT"), "mailold", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            SmtpSettingsStorage.SetCompanyId(Guid.NewGuid().ToString("N"), "");
            SmtpSettingsStorage.UpdateList();
        }

        public string Folder { get; }

        public void Set(RegistryKey root, string path, string name, object value)
        {
            using (var key = root.CreateSubKey(path))
            {
                key.SetValue(name ?? "", value);
            }
            _keys.Add((root, path));
        }

        public void CreateKey(RegistryKey root, string path)
        {
            root.CreateSubKey(path).Dispose();
            _keys.Add((root, path));
        }

        public void SetVariable(string name, string value)
        {
            Environment.SetEnvironmentVariable(name, value);
            _variables.Add(name);
        }

        /// <summary>Help items as the help-item server reads them; the Graph stop switch sends SMTP accounts over SMTP.</summary>
        public void HelpItems(params string[] ids)
        {
            var file = Path.Combine(Folder, "contexthelp.xml");
            var xml = new StringBuilder("<helpitems>");
            foreach (var id in ids)
            {
                xml.Append("<helpitem><dialogid>" + id + "</dialogid><value>1</value></helpitem>");
            }
            File.WriteAllText(file, xml.Append("</helpitems>").ToString());
            SetVariable("LXCONTEXTHELP_FILES", file);
        }

        /// <summary>Outlook installed, default and configured, its profile holding these accounts.</summary>
        public string Outlook(params string[] accounts)
        {
            Set(Registry.LocalMachine, @"SOFTWARE\Clients\Mail\Microsoft Outlook", null, "Microsoft Outlook");
            Set(Registry.CurrentUser, @"SOFTWARE\Clients\Mail", null, "Microsoft Outlook");
            CreateKey(Registry.CurrentUser, @"SOFTWARE\Microsoft\Office\16.0\Outlook\Profiles\Outlook");
            var store = Path.Combine(Folder, "outlook");
            Directory.CreateDirectory(store);
            File.WriteAllLines(Path.Combine(store, "accounts.txt"), accounts);
            SetVariable("OUTLOOK_STANDIN_DIR", store);
            return store;
        }

        public string Attachment(string name, string text)
        {
            var file = Path.Combine(Folder, name);
            File.WriteAllText(file, text);
            return file;
        }

        public void Dispose()
        {
            foreach (var (root, path) in _keys)
            {
                root.DeleteSubKeyTree(path, false);
            }
            foreach (var name in _variables)
            {
                Environment.SetEnvironmentVariable(name, null);
            }
            MailAccountStorage.SetCompanyId("", "");
            SmtpSettingsStorage.AccountList = new List<Lannetra.Components.MailOld.Generic.MailAccount>();
            SmtpSettingsStorage.SelectedAccount = null;
        }
    }

    /// <summary>
    /// A small SMTP server on 127.0.0.1 that takes every mail and keeps its text.
    /// </summary>
    internal sealed class SmtpTestServer : IDisposable
    {
        private readonly TcpListener _listener;

        public SmtpTestServer(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Task.Run(Serve);
        }

        public List<string> Mails { get; } = new List<string>();

        public List<string> Recipients { get; } = new List<string>();

        private async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                using (var stream = client.GetStream())
                using (var reader = new StreamReader(stream, Encoding.ASCII))
                using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
                {
                    writer.WriteLine("220 localhost ESMTP");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var command = line.Length >= 4 ? line.Substring(0, 4).ToUpperInvariant() : line;
                        if (command == "EHLO") { writer.WriteLine("250-localhost"); writer.WriteLine("250 8BITMIME"); }
                        else if (command == "DATA")
                        {
                            writer.WriteLine("354 go ahead");
                            var mail = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                            {
                                mail.AppendLine(line);
                            }
                            lock (Mails) { Mails.Add(mail.ToString()); }
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "RCPT") { lock (Recipients) { Recipients.Add(line); } writer.WriteLine("250 OK"); }
                        else if (command == "QUIT") { writer.WriteLine("221 bye"); break; }
                        else { writer.WriteLine("250 OK"); }
                    }
                }
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
