/*
 * Sends mail through a local Outlook installation via COM interop, taking the Outlook Application
 * from the function passed to the constructor. SendMailInternalAsync builds a MailItem in
 * GetOutlookMessage, then either shows it in a modal window or sends it straight away. A sender
 * address other than the default store's name switches the item to the matching Outlook account.
 * Embedded images are written to temp files for Outlook to attach; those paths are collected in
 * _filesToDelete and deleted once sending or displaying ends. LoginAsync and LogoutAsync complete
 * at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Microsoft.Office.Interop.Outlook;
using MimeKit;
using MimeKit.IO;
using Exception = System.Exception;
using LinkedResource = System.Net.Mail.LinkedResource;

using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Extensions;
using Lannetra.Components.Mail.Shared.Interface;
using System.Diagnostics.CodeAnalysis;

namespace Lannetra.Components.Mail.MailSender.Outlook
{
    using MailItem = Microsoft.Office.Interop.Outlook.MailItem;

    internal class OutlookMailSender : BaseMailSender
    {
        /// <summary>
        /// Called every time an Application is needed. With the default constructor, each call
        /// creates a new ApplicationClass.
        /// </summary>
        private readonly Func<Application> _appFunc;

        public OutlookMailSender()
            : this(() => new ApplicationClass())
        {
        }

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// SetLinkedResources adds paths to this list, and the finally block in
        /// SendMailInternalAsync deletes and clears them, so one instance serves one send at a
        /// time.
        /// </summary>
        private readonly List<string> _filesToDelete = new List<string>();

        internal OutlookMailSender(Func<Application> appFunc)
        {
            _appFunc = appFunc;
        }

        public override string Name => "Outlook";
        public override bool HtmlMailSupported => true;
        public override bool ReplyToSupported => true;
        /// <summary>
        /// With displayBefore set, the Outlook window itself acts as the preview.
        /// </summary>
        public override bool UseInternalMailPreviewWindow => false;

        protected override Task<string[]> GetAccountNamesInternalAsync()
        {
            try
            {
                // When Outlook is not configured, or when any COM call fails, an empty list is
                // returned instead of an exception.
                if (!MailEnvironment.IsOutlookConfigured())
                {
                    _logger.Warn("outlook seems to be installed but not configured");
                    return Task.FromResult(new string[0]);
                }

                // Each account contributes its SMTP address, the same value
                // GetMailForNonDefaultAccount matches against.
                return Task.FromResult(_appFunc().GetNamespace("MAPI").Accounts.Cast<Account>().Select(account => account.SmtpAddress).ToArray());
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "could not find accounts from outlook");
                return Task.FromResult(new string[0]);
            }
        }

        protected override Task<string> GetDefaultAccountNameInternalAsync()
        {
            // It returns the default store's display name, which GetOutlookMessage compares with the sender
            // address.
            return Task.FromResult(_appFunc().GetNamespace("MAPI").DefaultStore.DisplayName);
        }

        internal override async Task SendMailInternalAsync(IMailMessage message, bool displayBefore)
        {
            try
            {
                var m = await GetOutlookMessage(message).ConfigureAwait(false);

                if (displayBefore)
                {
                    _logger.Info("open outlook window to display mail");

                    // Display(true) is modal and returns only after the user closes the window, so
                    // the temp files remain until then.
                    m.Display(true);

                    _logger.Info("outlook display window was closed");
                }
                else
                {
                    m.Send();

                    _logger.Info("mail was sent successfully with outlook");
                }
            }
            finally
            {
                // Embedded image temp files are written in SetLinkedResources and must remain on
                // disk until Display or Send has returned. They are removed on both success and
                // failure, also when building the message failed after some were written.
                foreach (var file in _filesToDelete)
                {
                    // File.Delete does not throw when a listed path no longer exists.
                    File.Delete(file);
                }

                // The list is cleared so the next send starts empty.
                _filesToDelete.Clear();
            }
        }

        internal override Task LoginAsync(IMailAddress fromAddress)
        {
            return Task.CompletedTask;
        }

        internal override Task LogoutAsync()
        {
            return Task.CompletedTask;
        }

        private async Task<MailItem> GetOutlookMessage(IMailMessage message)
        {
            var outlookApp = _appFunc();

            MailItem email;

            // The sender address is compared exactly with the default store's display name. Any
            // difference goes through the account lookup, while a match or a missing sender uses
            // Outlook's default account.
            if (message.From != null && message.From.Address != await GetDefaultAccountNameInternalAsync().ConfigureAwait(false))
                email = GetMailForNonDefaultAccount(outlookApp, message.From.Address);
            else
                email = (MailItem)outlookApp.CreateItem(OlItemType.olMailItem);

            email.Subject = message.Subject;
            // Addresses are joined with ';'. Only Address is used, so display names are dropped.
            email.To = string.Join(";", message.To.Select(x => x.Address));
            email.CC = string.Join(";", message.Cc.Select(x => x.Address));
            email.BCC = string.Join(";", message.Bcc.Select(x => x.Address));

            if (message.ReplyTo != null)
            {
                email.ReplyRecipients.Add(message.ReplyTo.Address);
            }

            // Attachments are added from FilePath, so each file must exist on disk at this point.
            foreach (var attachment in message.Attachments.Select(x => x.FilePath))
            {
                email.Attachments.Add(attachment, Type.Missing, Type.Missing, Type.Missing);
            }

            // Unlike the Graph sender, an empty HTML string falls back to the plain text body
            // here.
            if (!string.IsNullOrEmpty(message.HtmlMessage))
            {
                email.HTMLBody = message.HtmlMessage;
                email.BodyFormat = OlBodyFormat.olFormatHTML;
            }
            else
            {
                email.Body = message.Message;
                email.BodyFormat = OlBodyFormat.olFormatPlain;
            }

            // Only messages that implement IHasLinkedResources get embedded images.
            if (message is IHasLinkedResources linkedMsg)
            {
                SetLinkedResources(email, linkedMsg);
            }

            return email;
        }

        private MailItem GetMailForNonDefaultAccount(Application outlookApp, string fromAddress)
        {
            // The comparison is exact, and SingleOrDefault throws when two accounts share the same
            // address.
            var account = outlookApp.GetNamespace("MAPI").Accounts.Cast<Account>().SingleOrDefault(acc => acc.SmtpAddress.Equals(fromAddress));
            if (account == null)
                throw new TallatixMailException("could not find outlook profile for address " + fromAddress);

            _logger.Info("create outllok mail message for account " + fromAddress);
            if (!(account.Application.CreateItem(OlItemType.olMailItem) is MailItem item))
                throw new TallatixMailException("could not create mail item for account " + fromAddress);

            // Both Sender and SendUsingAccount are set, so the item goes out from the chosen
            // account rather than the default one.
            item.Sender = account.CurrentUser.AddressEntry;
            item.SendUsingAccount = account;

            return item;
        }

        private void SetLinkedResources(MailItem mailItem, IHasLinkedResources msg)
        {
            try
            {
                if (msg.LinkedResources == null || !msg.LinkedResources.Any())
                {
                    return;
                }

                foreach (var embeddedImage in msg.LinkedResources)
                {
                    // The extension is appended to the temp file name, so the created empty .tmp
                    // file is deleted later together with the extended name; both are listed before
                    // the image is written.
                    var tempFile = Path.GetTempFileName();
                    var attachmentTempFile = tempFile + GetExtension(embeddedImage);
                    _filesToDelete.Add(tempFile);
                    _filesToDelete.Add(attachmentTempFile);

                    using (var memoryStream = new MemoryStream())
                    {
                        embeddedImage.ContentStream.CopyTo(memoryStream);

                        var bytes = memoryStream.ToArray();

                        File.WriteAllBytes(attachmentTempFile, bytes);

                        // ContentLink is passed as the position argument, and the next line stores
                        // the resource's ContentId on the attachment through its MAPI property
                        // accessor.
                        var attach = mailItem.Attachments.Add(attachmentTempFile, OlAttachmentType.olEmbeddeditem, null, embeddedImage.ContentLink);
                        attach.PropertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x3712001E", embeddedImage.ContentId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is wrapped here, including a failed temp file write. Paths already
                // listed are still deleted by the caller's finally block.
                throw new TallatixMailException("could not set linked resources to mail", this, ex);
            }
        }

        private static string GetExtension(LinkedResource resource)
        {
            // Maps the media type to a file extension for the temp file. Types not listed get
            // ".dat".
            switch (resource.ContentType.MediaType)
            {
                case "image/jpeg":
                    {
                        return ".jpg";
                    }
                case "image/png":
                    {
                        return ".png";
                    }
                case "image/gif":
                    {
                        return ".gif";
                    }
                case "image/bmp":
                    {
                        return ".bmp";
                    }
                case "image/tiff":
                    {
                        return ".tiff";
                    }
                case "application/pdf":
                    {
                        return ".pdf";
                    }
                default:
                    {
                        return ".dat";
                    }
            }
        }
    }
}
