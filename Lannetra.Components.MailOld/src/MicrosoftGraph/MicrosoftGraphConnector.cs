using Azure.Core;
using Azure.Identity;

using Lannetra.Components.Mail;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.MailOld.Export;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Helper;
using Lannetra.Components.MailOld.Interfaces;
using Lannetra.Components.MailOld.Smtp;
using Lannetra.Components.MailOld.UserInterface;
using FromMailDiscrepancyWindow = Lannetra.Components.Mail.UI.View.FromMailDiscrepancyWindow;

using HMG.Core.Diagnostics.LoggingV4;

using Microsoft.Graph;
using Microsoft.Graph.Me.SendMail;
using Microsoft.Graph.Models;
using Microsoft.Win32;

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Attachment = Microsoft.Graph.Models.Attachment;
using Message = Microsoft.Graph.Models.Message;

namespace Lannetra.Components.MailOld.MicrosoftGraph
{
    internal class MicrosoftGraphConnector : IMailConnector
    {
        /// <summary>
        /// Chosen once in the constructor: a per-user registry override first, then the value from
        /// the help item, then the all-zero id.
        /// </summary>
        private readonly string _clientId;

        /// <summary>
        /// The sign-in. A run without the Microsoft sign-in hands in a stand-in credential here, as
        /// OutlookMailSender takes its Outlook.
        /// </summary>
        internal static Func<InteractiveBrowserCredentialOptions, TokenCredential> CredentialFunc { get; set; } = options => new InteractiveBrowserCredential(options);

        /// <summary>
        /// Graph service address; null is Microsoft's. A per-user registry value beside the client id
        /// override points it elsewhere.
        /// </summary>
        private readonly string _graphBaseUrl;

        public MicrosoftGraphConnector()
        {
            // Refreshes the stored accounts before SendMail and AvailableAccountNames read them.
            SmtpSettingsStorage.UpdateList();

            var overridingClientId = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "clientId", null);
            var encrypedDefaultClientId = ContextHelpHelper.GetHelpItemValue("Lannetra.Components.MicrosoftGraph.ClientId", "value");
            var defaultClientId = DecryptString(encrypedDefaultClientId);

            // An empty registry string is not null and so still wins over the default.
            _clientId = overridingClientId ?? defaultClientId ?? "00000000-0000-0000-0000-000000000000";
            _graphBaseUrl = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "graphBaseUrl", null);
        }

        public void Dispose()
        {
        }

        public void SendMail(IMailItem mail)
        {
            // Blocks the caller until sending finishes; running on a pool thread keeps the awaits
            // from needing the caller's synchronization context.
            Task.Run(async () => await SendMailAsync(mail).ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private GraphServiceClient GetGraphClient(string loginHint)
        {
            // offline_access asks for a refresh token, so a later send may not need a new sign-in.
            var scopes = new[] { "Mail.Send", "offline_access", "User.Read" };
            var options = new InteractiveBrowserCredentialOptions
            {
                TenantId = "common",
                ClientId = _clientId,
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud,
                RedirectUri = new Uri("http://localhost")
            };

            // Only a known sender address is passed as a hint, so the sign-in page can preselect
            // that account.
            if (!string.IsNullOrEmpty(loginHint))
            {
                options.LoginHint = loginHint;
            }

            var interactiveCredential = CredentialFunc(options);
            // The token goes to the host of the configured Graph address; without one, to
            // Microsoft's Graph hosts.
            var authenticationProvider = new Microsoft.Graph.Authentication.AzureIdentityAuthenticationProvider(interactiveCredential,
                string.IsNullOrEmpty(_graphBaseUrl) ? null : new[] { new Uri(_graphBaseUrl).Host }, null, true, scopes);
            // Windows sends through WinHTTP; where that is missing (Mono on Unix), through the
            // managed HTTP handler.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                var httpClient = GraphClientFactory.Create(finalHandler: new System.Net.Http.HttpClientHandler());
                return new GraphServiceClient(httpClient, authenticationProvider, _graphBaseUrl);
            }
            return new GraphServiceClient(authenticationProvider, _graphBaseUrl);
        }

        private async Task SendMailAsync(IMailItem mail)
        {
            MailAccount sendMailAccount = SmtpSettingsStorage.AccountList.FirstOrDefault(acc => acc.MailAddress == mail.From?.Address);
            // A sender without a stored account also goes through Graph; only stored accounts
            // without active OAuth2 use SMTP.
            if (sendMailAccount == null || (sendMailAccount.IsOAuth2Available && sendMailAccount.IsOAuth2Activated))
            {
                await SendMailWithOauth2(mail).ConfigureAwait(false);
            }
            else
            {
                using (SmtpConnector smtpCon = new SmtpConnector(sendMailAccount))
                {
                    await smtpCon.LoginToAccountAsync().ConfigureAwait(false);
                    // Login must finish before sending, and the connector is disposed afterwards
                    // even if sending throws.
                    smtpCon.SendMail(mail);
                }
            }
        }

        private async Task SendMailWithOauth2(IMailItem mail)
        {
            try
            {
                string mailFromAddress = mail.From?.Address;
                GraphServiceClient graphClient = GetGraphClient(mailFromAddress);

                User user;
                if (mailFromAddress != null)
                {
                    // Compares the signed-in account with the From address; if they differ the
                    // user decides, and cancelling ends the send quietly without an error.
                    user = await graphClient.Me.GetAsync().ConfigureAwait(false);

                    if (!string.Equals(user.Mail, mailFromAddress, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (!ShowFromMailDiscrepancy(mailFromAddress, user.Mail))
                        {
                            return;
                        }
                    }
                }
                else
                {
                    // No From address, so the signed-in account is the sender.
                    user = await graphClient.Me.GetAsync().ConfigureAwait(false);
                }


                SendMailPostRequestBody sendGraphMail = new SendMailPostRequestBody()
                {
                    Message = ToMessage(mail),
                    SaveToSentItems = true
                };

                // Always sends from the signed-in mailbox.
                await graphClient.Me.SendMail.PostAsync(sendGraphMail).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Logged here and rethrown so the caller still sees the failure.
                _logger.Error(e, "exception occured during mail send with Microsoft Graph.");
                throw;
            }
        }

        private static bool ShowFromMailDiscrepancy(string mailFromAddress, string loginAddress)
        {
            // The WPF window needs its own STA thread because this code runs on a pool thread; the
            // event makes the caller wait until the dialog closes.
            var mailDiscrepancyResult = false;
            var mailDiscrepancyResultEvent = new ManualResetEvent(false);
            Thread t = new Thread(() =>
            {
                try
                {
                    FromMailDiscrepancyWindow discreapancy = new FromMailDiscrepancyWindow(mailFromAddress, loginAddress);
                    discreapancy.ShowDialog();
                    // Closing the dialog without a choice counts as cancel.
                    mailDiscrepancyResult = discreapancy.DialogResult ?? false;
                }
                finally
                {
                    // Set in finally so the waiting thread is released even if the window throws.
                    mailDiscrepancyResultEvent.Set();
                }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            mailDiscrepancyResultEvent.WaitOne();
            return mailDiscrepancyResult;
        }

        private static Message ToMessage(IMailItem mail)
        {
            Message message = new Message();

            if (mail.To != null)
            {
                message.ToRecipients = new System.Collections.Generic.List<Recipient>();
                foreach (var recipient in mail.To)
                {
                    message.ToRecipients.Add(new Recipient()
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = recipient.Address,
                            Name = recipient.DisplayName
                        }
                    });
                }
            }
            if (mail.Cc != null)
            {
                message.CcRecipients = new System.Collections.Generic.List<Recipient>();
                foreach (var recipient in mail.Cc)
                {
                    message.CcRecipients.Add(new Recipient()
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = recipient.Address,
                            Name = recipient.DisplayName
                        }
                    });
                }
            }
            if (mail.Bcc != null)
            {
                message.BccRecipients = new System.Collections.Generic.List<Recipient>();
                foreach (var recipient in mail.Bcc)
                {
                    message.BccRecipients.Add(new Recipient()
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = recipient.Address,
                            Name = recipient.DisplayName
                        }
                    });
                }
            }

            IMailToSend mailToSend = mail as IMailToSend;
            if (mailToSend?.ReplyTo != null)
            {
                message.ReplyTo = new System.Collections.Generic.List<Recipient>()
                {
                    new Recipient()
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = mailToSend.ReplyTo.Address,
                            Name = mailToSend.ReplyTo.DisplayName
                        }
                    }
                };
            }

            message.Subject = mail.Subject;
            // HTML is used when present; otherwise the plain-text message becomes the body.
            if (mailToSend?.HtmlMessage != null)
            {
                message.Body = new ItemBody
                {
                    ContentType = BodyType.Html,
                    Content = mailToSend.HtmlMessage
                };
            }
            else
            {
                message.Body = new ItemBody
                {
                    ContentType = BodyType.Text,
                    Content = mail.Message
                };
            }

            if (mail.Attachments != null)
            {
                message.Attachments = new System.Collections.Generic.List<Attachment>();
                foreach (var attachment in mail.Attachments)
                {
                    message.Attachments.Add(new FileAttachment()
                    {
                        Name = attachment.DisplayName,
                        ContentBytes = attachment.ReadAttachment()
                    });
                }
            }

            // Writes the exported MSG bytes for the caller while the message is built, before the
            // send and so even if the send fails.
            if (mailToSend?.ExportMsgAction != null)
            {
                MemoryStream memStream = new MemoryStream();
                MsgExport.ExportToStream(mailToSend, memStream);
                byte[] exportBytes = memStream.ToArray();
                mailToSend.ExportMsgAction(exportBytes);
            }

            return message;
        }

        public void DisplayMail(IMailItem mail)
        {
            // Shows our own preview and sends only when it is confirmed; Graph itself has no
            // display function here.
            if (AllowOwnPreviewWindow)
            {
                MailPreview preview = new MailPreview(mail as IMailToSend, "Microsoft Graph");
                if (preview.ShowDialog().GetValueOrDefault())
                {
                    SendMail(mail);
                }
            }
            else
            {
                _logger.Log(LogLevel.Error, "Not supported call to Microsoft Graph. Function = 'DisplayMail'");
                throw new NotSupportedException(MailMessages.smapi_display_mail_not_available);
            }
        }

        public IMailItem ReadNextMailInfo()
        {
            throw new NotImplementedException();
        }

        public IMailItem ReadReverseNextMailInfo()
        {
            throw new NotImplementedException();
        }

        public IMailItem ReadMailById(string identifier)
        {
            throw new NotImplementedException();
        }

        public void ResetMailIteration()
        {
            throw new NotImplementedException();
        }

        public bool IsReverseListSupported()
        {
            return false;
        }

        public bool IsDisplayMailSupported()
        {
            return AllowOwnPreviewWindow;
        }

        public bool AreHtmlMailsSupported()
        {
            return true;
        }

        public int GetCurrentFolderMailCount()
        {
            throw new NotImplementedException();
        }

        public void DeleteMail(IMailItem mail, bool forcePermanentDelete)
        {
            throw new NotImplementedException();
        }

        public string DefaultFrom => SmtpSettingsStorage.DefaultMailAccount;

        public string[] GetInboxFolders()
        {
            throw new NotImplementedException();
        }

        public void SwitchFolderAndResetIteration(string foldername)
        {
            throw new NotImplementedException();
        }

        public string[] AvailableAccountNames => SmtpSettingsStorage.AccountList.Select(acc => acc.MailAddress).ToArray();

        public void Close()
        {
            throw new NotImplementedException();
        }

        public bool AllowOwnPreviewWindow { get; set; }

        public bool IsReplyToSupported()
        {
            return true;
        }

        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Each char is XORed with 66 (3 * 22, since * binds tighter than ^) and then Base64
        /// encoded from UTF-8; DecryptString reverses both steps.
        /// </summary>
        private static string EncryptString(string input)
        {
            var inBytes = input.ToCharArray();

            for (int i = 0; i < inBytes.Length; i++)
            {
                inBytes[i] = (char)(inBytes[i] ^ 3 * 22);
            }

            var base64Result = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(inBytes));

            return base64Result;
        }

        private static string DecryptString(string input)
        {
            // Null or empty input gives null, so the constructor falls back to the next client id
            // source.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            var inBytes = Convert.FromBase64String(input);
            var bytes = System.Text.Encoding.UTF8.GetChars(inBytes);

            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = (char)(bytes[i] ^ 3 * 22);
            }

            return new string(bytes);
        }
    }
}
