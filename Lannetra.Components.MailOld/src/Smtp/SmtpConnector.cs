using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Interfaces;
using Lannetra.Components.MailOld.UserInterface;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.MailOld.Smtp
{
    /// <summary>
    /// Sends via a saved mail account over SMTP (MailKit). Without a given account the sender's
    /// account is used, otherwise the default account.
    /// </summary>
    public class SmtpConnector : IMailConnector
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        private readonly MailAccount _account;
        private readonly SmtpClient _client = new SmtpClient();
        private MailAccount _loggedInAccount;

        public SmtpConnector()
        {
            SmtpSettingsStorage.UpdateList();
        }

        public SmtpConnector(MailAccount account)
        {
            _account = account;
        }

        private static MailAccount[] SmtpAccounts => SmtpSettingsStorage.AccountList.Where(acc => !acc.IsOAuth2Activated).ToArray();

        /// <summary>
        /// Logs on to the account's server; without a saved account nothing happens.
        /// </summary>
        public Task LoginToAccountAsync()
        {
            var account = _account ?? SmtpAccounts.FirstOrDefault(acc => acc.IsDefault) ?? SmtpAccounts.FirstOrDefault();
            return account == null ? Task.CompletedTask : LoginAsync(account);
        }

        private async Task LoginAsync(MailAccount account)
        {
            try
            {
                if (_client.IsConnected)
                {
                    await _client.DisconnectAsync(true).ConfigureAwait(false);
                }
                var options = account.SecureMethod == "STARTTLS" ? SecureSocketOptions.StartTls
                    : account.SecureMethod == "SSL" || account.SecureMethod == "SSL/TLS" ? SecureSocketOptions.SslOnConnect
                    : SecureSocketOptions.Auto;
                _client.Timeout = 10000;
                await _client.ConnectAsync(account.Server, int.Parse(account.Port), options).ConfigureAwait(false);
                if (_client.AuthenticationMechanisms.Any() && !string.IsNullOrEmpty(account.UserName))
                {
                    await _client.AuthenticateAsync(account.UserName, PasswordHelper.DecryptPassword(account.EncryptedPassword)).ConfigureAwait(false);
                }
                _loggedInAccount = account;
            }
            catch (Exception e)
            {
                Log.Error(e, "SMTP login to " + account.Server + " failed");
                throw new SmtpMailException(MailMessages.smtp_send_error + e.Message, e);
            }
        }

        public void SendMail(IMailItem mail)
        {
            var account = _account ?? SmtpAccounts.FirstOrDefault(acc => mail.From != null && string.Equals(acc.MailAddress, mail.From.Address, StringComparison.OrdinalIgnoreCase))
                          ?? _loggedInAccount;
            if (account == null)
            {
                throw new MailException(MailMessages.smtp_no_accounts);
            }
            if (account != _loggedInAccount)
            {
                LoginAsync(account).GetAwaiter().GetResult();
            }

            var mailToSend = mail as IMailToSend;
            if (mailToSend?.ExportMsgAction != null)
            {
                using (var stream = new MemoryStream())
                {
                    MsgExport.ExportToStream(mailToSend, stream);
                    mailToSend.ExportMsgAction(stream.ToArray());
                }
            }

            try
            {
                _client.Send(ToMimeMessage(mail, account));
                Log.Info("mail was sent with smtp account " + account.MailAddress);
            }
            catch (Exception e)
            {
                Log.Error(e, "SMTP send failed");
                throw new SmtpMailException(MailMessages.smtp_send_error + e.Message, e);
            }
        }

        private static MimeMessage ToMimeMessage(IMailItem mail, MailAccount account)
        {
            var message = new MimeMessage();
            message.From.Add(mail.From != null ? new MailboxAddress(mail.From.DisplayName, mail.From.Address) : new MailboxAddress(account.Alias, account.MailAddress));
            message.To.AddRange((mail.To ?? new IMailAddress[0]).Select(a => new MailboxAddress(a.DisplayName, a.Address)));
            message.Cc.AddRange((mail.Cc ?? new IMailAddress[0]).Select(a => new MailboxAddress(a.DisplayName, a.Address)));
            message.Bcc.AddRange((mail.Bcc ?? new IMailAddress[0]).Select(a => new MailboxAddress(a.DisplayName, a.Address)));
            var mailToSend = mail as IMailToSend;
            if (mailToSend?.ReplyTo != null)
            {
                message.ReplyTo.Add(new MailboxAddress(mailToSend.ReplyTo.DisplayName, mailToSend.ReplyTo.Address));
            }
            message.Subject = mail.Subject ?? "";

            var body = new BodyBuilder { TextBody = mail.Message };
            if (!string.IsNullOrEmpty(mailToSend?.HtmlMessage))
            {
                body.HtmlBody = mailToSend.HtmlMessage;
                foreach (var resource in mailToSend.LinkedResources ?? Enumerable.Empty<System.Net.Mail.LinkedResource>())
                {
                    var part = body.LinkedResources.Add(resource.ContentId, resource.ContentStream, ContentType.Parse(resource.ContentType.ToString()));
                    part.ContentId = resource.ContentId;
                }
            }
            foreach (var attachment in mail.Attachments ?? new IMailAttachment[0])
            {
                body.Attachments.Add(attachment.DisplayName, attachment.ReadAttachment());
            }
            message.Body = body.ToMessageBody();
            return message;
        }

        public void DisplayMail(IMailItem mail)
        {
            if (!AllowOwnPreviewWindow)
            {
                throw new NotSupportedException(MailMessages.smapi_display_mail_not_available);
            }
            if (new MailPreview(mail as IMailToSend, "SMTP").ShowDialog().GetValueOrDefault())
            {
                SendMail(mail);
            }
        }

        public IMailItem ReadReverseNextMailInfo() => throw new NotSupportedException();

        public IMailItem ReadMailById(string identifier) => throw new NotSupportedException();

        public bool AreHtmlMailsSupported() => true;

        public bool IsDisplayMailSupported() => AllowOwnPreviewWindow;

        public bool IsReplyToSupported() => true;

        public void DeleteMail(IMailItem mail, bool forcePermanentDelete) => throw new NotSupportedException();

        public string DefaultFrom => _account?.MailAddress ?? SmtpSettingsStorage.DefaultMailAccount;

        public string[] GetInboxFolders() => throw new NotSupportedException();

        public void SwitchFolderAndResetIteration(string foldername) => throw new NotSupportedException();

        public string[] AvailableAccountNames => _account != null ? new[] { _account.MailAddress } : SmtpAccounts.Select(acc => acc.MailAddress).ToArray();

        public bool AllowOwnPreviewWindow { get; set; }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (_client.IsConnected)
            {
                _client.Disconnect(true);
            }
            _client.Dispose();
        }
    }
}
