using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Mail
{
    /// <summary>
    /// A small SMTP server on 127.0.0.1 for the mail tests: AUTH PLAIN/LOGIN against one user and
    /// password, keeps every received mail (sender, recipients, data).
    /// </summary>
    public sealed class SmtpTestServer : IDisposable
    {
        public class Received
        {
            public string From;
            public List<string> Recipients = new List<string>();
            public string Data;
        }

        private readonly TcpListener _listener;
        private readonly string _user, _password;
        public readonly List<Received> Mails = new List<Received>();
        public int Logins;
        /// <summary>Reply to a wrong password; a server may answer other than 535.</summary>
        public string AuthFailReply = "535 5.7.8 Authentication credentials invalid";

        public SmtpTestServer(int port, string user, string password)
        {
            _user = user;
            _password = password;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = port;
            new Thread(AcceptLoop) { IsBackground = true }.Start();
        }

        public int Port { get; }

        private void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    var client = _listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                Received mail = null;
                try
                {
                    writer.WriteLine("220 localhost test smtp");
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        var cmd = line.ToUpperInvariant();
                        if (cmd.StartsWith("EHLO") || cmd.StartsWith("HELO"))
                        {
                            writer.WriteLine("250-localhost");
                            writer.WriteLine("250 AUTH PLAIN LOGIN");
                        }
                        else if (cmd.StartsWith("AUTH PLAIN"))
                        {
                            var arg = line.Length > 11 ? line.Substring(11).Trim() : Ask(reader, writer, "334 ");
                            var parts = Encoding.UTF8.GetString(Convert.FromBase64String(arg)).Split('\0');
                            Auth(writer, parts[1], parts[2]);
                        }
                        else if (cmd.StartsWith("AUTH LOGIN"))
                        {
                            var user = Decode(Ask(reader, writer, "334 VXNlcm5hbWU6"));
                            Auth(writer, user, Decode(Ask(reader, writer, "334 UGFzc3dvcmQ6")));
                        }
                        else if (cmd.StartsWith("MAIL FROM:"))
                        {
                            mail = new Received { From = Address(line) };
                            writer.WriteLine("250 OK");
                        }
                        else if (cmd.StartsWith("RCPT TO:"))
                        {
                            mail.Recipients.Add(Address(line));
                            writer.WriteLine("250 OK");
                        }
                        else if (cmd == "DATA")
                        {
                            writer.WriteLine("354 end with .");
                            var data = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                data.AppendLine(line.StartsWith("..") ? line.Substring(1) : line);
                            mail.Data = data.ToString();
                            lock (Mails) Mails.Add(mail);
                            writer.WriteLine("250 queued");
                        }
                        else if (cmd == "QUIT")
                        {
                            writer.WriteLine("221 bye");
                            return;
                        }
                        else
                        {
                            writer.WriteLine("250 OK");
                        }
                    }
                }
                catch (IOException) { }
            }
        }

        private static string Ask(StreamReader reader, StreamWriter writer, string prompt)
        {
            writer.WriteLine(prompt);
            return reader.ReadLine();
        }

        private static string Decode(string base64) => Encoding.UTF8.GetString(Convert.FromBase64String(base64));

        private static string Address(string line) => line.Substring(line.IndexOf('<') + 1).Split('>')[0];

        private void Auth(StreamWriter writer, string user, string password)
        {
            if (user == _user && password == _password)
            {
                Interlocked.Increment(ref Logins);
                writer.WriteLine("235 2.7.0 Authentication successful");
            }
            else
            {
                writer.WriteLine(AuthFailReply);
            }
        }

        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
