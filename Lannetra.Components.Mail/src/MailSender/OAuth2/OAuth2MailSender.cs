/*
 * Sends mail through the Microsoft Graph API as the signed-in user, and offers only stored
 * accounts of type OAuthMailAccount. AdditionalValidateMailSteps checks the sender, LoginAsync
 * builds a Graph client for that sender's stored user name, and SendMailInternalAsync turns the
 * message into a Graph Message and posts it to the user's sendMail endpoint. The client is kept in
 * _graphClient between those calls, so a send relies on LoginAsync having run first. The
 * application id comes from a per-user registry value or, failing that, from a Base64 help item
 * that DecryptString decodes.
 */
using Azure.Core;
using Azure.Identity;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BodyType = Microsoft.Graph.Models.BodyType;
using File = System.IO.File;
using Message = Microsoft.Graph.Models.Message;
using Recipient = Microsoft.Graph.Models.Recipient;
using Resource = System.Net.Mail.LinkedResource;

namespace Lannetra.Components.Mail.MailSender.OAuth2
{
    internal class OAuth2MailSender : BaseMailSender
    {
        /// <summary>
        /// The field initializer runs once per instance, so a changed registry value is only picked
        /// up by a new sender object.
        /// </summary>
        private readonly string _clientId = GetClientId();

        /// <summary>
        /// The sign-in. A run without the Microsoft sign-in hands in a stand-in credential here, as
        /// OutlookMailSender takes its Outlook.
        /// </summary>
        internal static Func<InteractiveBrowserCredentialOptions, TokenCredential> CredentialFunc { get; set; } = options => new InteractiveBrowserCredential(options);
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public OAuth2MailSender()
        {
        }

        public override string Name => "OAuth2";
        public override bool HtmlMailSupported => true;
        public override bool ReplyToSupported => true;
        /// <summary>
        /// SendMailInternalAsync never reads displayBefore, so any preview has to come from the
        /// internal window.
        /// </summary>
        public override bool UseInternalMailPreviewWindow => true;

        protected override Task<string[]> GetAccountNamesInternalAsync()
        {
            // Accounts of other types are skipped, and an empty storage gives an empty array.
            return Task.FromResult(MailAccountStorage.AccountList
                .Where(acc => acc is OAuthMailAccount)
                .Select(acc => acc.MailAddress)
                .ToArray());
        }

        protected override Task<string> GetDefaultAccountNameInternalAsync()
        {
            var account = MailAccountStorage.DefaultMailAccount;

            // A null default account and one of another type both give an empty string rather than
            // null.
            return Task.FromResult(account is OAuthMailAccount ? account.MailAddress : "");
        }

        internal override async Task SendMailInternalAsync(IMailMessage message, bool displayBefore)
        {
            try
            {
                var outlookMessage = await GetMessage(message);

                // SaveToSentItems keeps a copy of the sent message in the user's Sent Items
                // folder.
                var sendMailRequest = new Microsoft.Graph.Me.SendMail.SendMailPostRequestBody
                {
                    Message = outlookMessage,
                    SaveToSentItems = true
                };

                // _graphClient is the client LoginAsync built for this sender, and GetMessage has
                // already used it when the From address had no bracketed form.
                await _graphClient.Me.SendMail.PostAsync(sendMailRequest).ConfigureAwait(false);
            }
            catch (AuthenticationFailedException ex)
            {
                // Sign-in failures from Azure.Identity are wrapped in the component's mail
                // exception with a user-facing German text, and the original is kept as the inner
                // exception.
                _logger.Error(ex, "authentication failed during mail send with Microsoft Graph.");

                throw new TallatixMailException("Die Anmeldung bei Ihrem Konto ist fehlgeschlagen", this, ex);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "exception occured during mail send with Microsoft Graph.");

                // Any other error is logged and rethrown with its original stack trace.
                throw;
            }
        }

        internal override Task LoginAsync(IMailAddress fromAddress)
        {
            var mailAddress = fromAddress?.Address;
            var mailAccount = MailAccountStorage.GetMailAccount(fromAddress);
            // Without such an account there is nothing to sign in to; the check of the message
            // names it.
            if (mailAccount == null)
                return Task.CompletedTask;
            // The stored user name becomes the login hint, so the browser sign-in proposes that
            // account.
            var loginHint = mailAccount.UserName;
            // Each login builds a new credential and client and replaces the previous one.
            _graphClient = GetGraphClient(loginHint);

            return Task.CompletedTask;
        }

        internal override Task LogoutAsync()
        {
            // Nothing is cleared here, so the client stays in _graphClient until the next login
            // replaces it.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Checks that the sender maps to a stored OAuth account; LoginAsync, which runs first,
        /// signs in to nothing when there is no stored account.
        /// </summary>
        internal override void AdditionalValidateMailSteps(IMailMessage message)
        {
            if (message.From == null)
            {
                throw new MailMessageNotValidException("no mail address was set as 'from' address");
            }

            // The checks run in order (no sender, then no stored account, then wrong account
            // type), and the exception names the first one that fails.
            var account = MailAccountStorage.GetMailAccount(message.From);
            if (account == null)
            {
                throw new MailMessageNotValidException("no mail account found for mail address " + message.From.Address);
            }

            if (account is not OAuthMailAccount)
            {
                throw new MailMessageNotValidException("mail account for mail address " + message.From.Address + " is not an OAuth2 account");
            }
        }

        private static string GetClientId()
        {
            // A per-user registry value takes precedence over the built-in id.
            if (MailRegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.CurrentUser, @"SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "clientId", out string theValue))
            {
                return theValue;
            }

            // Otherwise the id is read from a help item stored as Base64 text. An empty or missing
            // item makes DecryptString return null, and the fixed GUID is used instead.
            return DecryptString(ContextHelpHelper.GetHelpItemValue("Lannetra.Components.MicrosoftGraph.ClientId", "value"))
                ?? "00000000-0000-0000-0000-000000000000";
        }

        /// <summary>
        /// The field is null until LoginAsync finds a stored account. SendMailInternalAsync and
        /// GetFromAddress both read it.
        /// </summary>
        private GraphServiceClient? _graphClient = null;

        private GraphServiceClient GetGraphClient(string loginHint)
        {
            // Mail.Send allows sending and offline_access asks for a refresh token. User.Read
            // covers the profile read that GetFromAddress makes.
            var scopes = new[] { "Mail.Send", "offline_access", "User.Read" };

            // Tenant "common" accepts both organisational and personal Microsoft accounts. The
            // localhost redirect is where the interactive credential receives the browser's
            // answer.
            var options = new InteractiveBrowserCredentialOptions
            {
                TenantId = "common",
                ClientId = _clientId, // ist dann für alle Benutzer gleich
                AuthorityHost = AzureAuthorityHosts.AzurePublicCloud,
                RedirectUri = new Uri("http://localhost")
            };
            // With no hint, LoginHint stays unset, and the sign-in page lets the user pick any
            // account.
            if (!String.IsNullOrEmpty(loginHint))
            {
                options.LoginHint = loginHint;
            }
            var interactiveCredential = CredentialFunc(options);

            // Graph service address; null is Microsoft's. A per-user registry value beside the
            // client id override points it elsewhere.
            MailRegistryHelper.TryGetValue(Microsoft.Win32.RegistryHive.CurrentUser, @"SOFTWARE\Tallatix\MailClient\MicrosoftOAuth2", "graphBaseUrl", out string graphBaseUrl);
            // The token goes to the host of that address; without one, to Microsoft's Graph hosts.
            var authenticationProvider = new Microsoft.Graph.Authentication.AzureIdentityAuthenticationProvider(interactiveCredential,
                string.IsNullOrEmpty(graphBaseUrl) ? null : new[] { new Uri(graphBaseUrl).Host }, null, true, scopes);
            // Windows sends through WinHTTP; where that is missing (Mono on Unix), through the
            // managed HTTP handler.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                var httpClient = GraphClientFactory.Create(finalHandler: new System.Net.Http.HttpClientHandler());
                return new GraphServiceClient(httpClient, authenticationProvider, graphBaseUrl);
            }
            return new GraphServiceClient(authenticationProvider, graphBaseUrl);
        }

        /// <summary>
        /// Accepts either a bare address or the form Name &lt;address&gt;. The lazy Name group
        /// followed by \s* leaves the space before '&lt;' out of the name, so "Team &lt;a@b&gt;"
        /// gives Name "Team" and Address "a@b".
        /// </summary>
        private static EmailAddress ParseMailAddressWithSquareBrackets(IMailAddress address)
        {
            var mailAddressString = address.Address;

            var regex = new Regex(@"^(?<Name>.+?)\s*<(?<Email>.+?)>$");
            var match = regex.Match(mailAddressString);
            if (match.Success)
            {
                var name = match.Groups["Name"].Value;
                var email = match.Groups["Email"].Value;

                return new EmailAddress { Name = name.Trim(), Address = email.Trim() };
            }

            // For a bare address, DisplayName (which may be null) becomes the name and the address
            // is trimmed.
            return new EmailAddress { Name = address.DisplayName?.Trim(), Address = address.Address.Trim() };
        }

        private async Task<Message> GetMessage(IMailMessage mail)
        {
            // The sender is resolved first, and this may cost a Graph request for the user's
            // display name.
            var msg = new Message
            {
                From = await GetFromAddress(mail)
            };

            // A null list leaves the recipient property unset, while an empty list sends an empty
            // one. Cc and Bcc below follow the same rule.
            if (mail.To != null)
            {
                msg.ToRecipients = [];
                foreach (var email in mail.To)
                {
                    msg.ToRecipients.Add(new Recipient { EmailAddress = ParseMailAddressWithSquareBrackets(email) });
                }
            }
            if (mail.Cc != null)
            {
                msg.CcRecipients = [];
                foreach (var email in mail.Cc)
                {
                    msg.CcRecipients.Add(new Recipient { EmailAddress = ParseMailAddressWithSquareBrackets(email) });
                }
            }
            if (mail.Bcc != null)
            {
                msg.BccRecipients = [];
                foreach (var email in mail.Bcc)
                {
                    msg.BccRecipients.Add(new Recipient { EmailAddress = ParseMailAddressWithSquareBrackets(email) });
                }
            }
            if (mail.ReplyTo != null)
            {
                // Only the single ReplyTo address is carried over.
                msg.ReplyTo = new List<Recipient>(1) { new Recipient { EmailAddress = ParseMailAddressWithSquareBrackets(mail.ReplyTo) } };
            }

            msg.Subject = mail.Subject;

            // Any non-null HtmlMessage wins, even an empty one. Only a null HtmlMessage sends the
            // plain text body.
            if (mail.HtmlMessage != null)
            {
                msg.Body = new ItemBody { ContentType = BodyType.Html, Content = mail.HtmlMessage };
            }
            else
            {
                msg.Body = new ItemBody { ContentType = BodyType.Text, Content = mail.Message };
            }

            if (mail.Attachments != null)
            {
                msg.Attachments = [];
                foreach (var attachment in mail.Attachments)
                {
                    // Each attachment goes in as the bytes from Content. FilePath, which the
                    // Outlook sender uses, is not read here.
                    msg.Attachments.Add(new FileAttachment
                    {
                        Name = attachment.DisplayName,
                        ContentBytes = attachment.Content
                    });
                }
            }

            return msg;
        }

        /// <summary>
        /// Splits the Name &lt;address&gt; form the same way as ParseMailAddressWithSquareBrackets.
        /// For a bare address, the name is the sender's DisplayName or, when that is empty, the
        /// signed-in user's display name fetched from Graph.
        /// </summary>
        private async Task<Recipient?> GetFromAddress(IMailMessage mail)
        {
            var mailAddressString = mail.From.Address;

            var regex = new Regex(@"^(?<Name>.+?)\s*<(?<Email>.+?)>$");
            var match = regex.Match(mailAddressString);
            if (match.Success)
            {
                var name = match.Groups["Name"].Value;
                var email = match.Groups["Email"].Value;

                return new Recipient { EmailAddress = new EmailAddress { Address = email.Trim(), Name = name.Trim() } };
            }

            var user = await _graphClient.Me.GetAsync().ConfigureAwait(false);

            return new Recipient { EmailAddress = new EmailAddress { Address = mail.From.Address.Trim(), Name = string.IsNullOrEmpty(mail.From.DisplayName) ? user.DisplayName : mail.From.DisplayName } };
        }

        #region encryption things

        /// <summary>
        /// XORs each UTF-16 char with 66, then UTF-8 encodes and Base64 encodes the result.
        /// DecryptString undoes these steps in reverse order.
        /// </summary>
        private static string EncryptString(string input)
        {
            var chars = input.ToCharArray();

            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] ^= (char)66;
            }

            var bytes = Encoding.UTF8.GetBytes(chars);

            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Null or empty input returns null, which GetClientId replaces with its fallback. Input
        /// that is not valid Base64 makes FromBase64String throw a FormatException.
        /// </summary>
        private static string? DecryptString(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            var bytes = Convert.FromBase64String(input);

            var chars = Encoding.UTF8.GetChars(bytes);

            for (int i = 0; i < chars.Length; i++)
            {
                chars[i] ^= (char)66;
            }

            return new string(chars);
        }

        #endregion encryption things
    }
}
