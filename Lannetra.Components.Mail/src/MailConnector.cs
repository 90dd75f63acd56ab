using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.Generic;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.MailSender.OAuth2;
using Lannetra.Components.Mail.MailSender.Smapi;
using Lannetra.Components.Mail.MailSender.Smtp;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using System;
using Lannetra.Components.Mail.Helper;

namespace Lannetra.Components.Mail
{

    /// <summary>
    /// a connector that allows to talk with the mail interface.
    /// This class is called by Visual Basic 6
    /// </summary>
    [Obsolete("the old mail component is deprecated and will be removed in the future. See '$/Components/Mail/Dev/README_Umstieg.md' for instructions to switch to new mail component")]
    public class MailConnector : IMailConnector, IDisposable
    {
        private readonly string _defaultBcc;
        private IMailSenderAsync _sender;
        /// <summary>
        /// The plain SMTP sender the connector was made with; null for every other sender type.
        /// </summary>
        private readonly SmtpMailSender _smtpSender;

        public MailConnector(MailSenderType type, string defaultBcc)
        {
            this._sender = MailSenderFactory.GetAsyncMailSender(type);
            this._smtpSender = this._sender as SmtpMailSender;
            this._defaultBcc = defaultBcc;
        }

        /// <summary>
        /// Sends a mail to a mailaddress. This will open the mailclient if needed
        /// </summary>
        /// <param name="mail"></param>
        public void SendMail(IMailItem mail)
        {
            // Must run before the message is built and sent, because it picks the sender for this
            // mail's From address.
            CheckIfSmtpOrOauth2(mail);

            var mailToSend = mail as MailToSend;
            // A mail that is not a MailToSend yields a null message, which is still passed on to
            // the sender.
            var message = mailToSend?.ToNewMailMessage(_defaultBcc);
            // Task.Run moves the async send off the caller's thread so blocking on the result
            // cannot deadlock a single-threaded COM or UI caller.
            Task.Run(() => _sender.SendMailAsync(message, false)).GetAwaiter().GetResult();
        }


        /// <summary>
        /// Displays the mail window in the outlook or thunderbird specific mail client
        /// </summary>
        /// <param name="mail"></param>
        public void DisplayMail(IMailItem mail)
        {
            CheckIfSmtpOrOauth2(mail);

            var mailToSend = mail as MailToSend;
            var message = mailToSend?.ToNewMailMessage(_defaultBcc);
            // The true flag asks the sender to display the mail instead of sending it silently.
            Task.Run(() => _sender.SendMailAsync(message, true)).GetAwaiter().GetResult();
        }

        private void CheckIfSmtpOrOauth2(IMailItem mail)
        {
			// The switch to OAuth only happens when the connector was made with plain SMTP; other
			// sender types keep their own account handling.
			if (_smtpSender != null)
			{
				var from = mail.From?.Address;
				// SingleOrDefault throws if two stored accounts share the same address, and a
				// missing account leaves the SMTP sender in place.
				if (MailAccountStorage.AccountList.SingleOrDefault(acc => acc.MailAddress.Equals(from)) is OAuthMailAccount)
				{
					// An OAuth sender already in place is kept for the next mail from an OAuth address.
					if (!(_sender is OAuth2MailSender))
						_sender = MailSenderFactory.GetAsyncMailSender(MailSenderType.OAuthSmtpMailSenderType);
				}
				else
				{
					// Mails from other addresses go through the SMTP sender again.
					_sender = _smtpSender;
				}
			}
		}

		/// <summary>
		/// skips the next mails cursor to the predecessor in the specific folder.
		/// if the folder was changed, its recreate the cursor to the first predecessor.
		/// </summary>
        public IMailItem ReadReverseNextMailInfo()
        {
            throw new System.NotImplementedException("read mails is not supported any more");
        }

        /// <summary>
        /// It returns a specific mail by the given entry ID.
        /// if the entry ID is null or MailInfo array is empty, the result will also be null.
        /// The only hint to find a mail by just EntryID is Outlook. s.http://msdn.microsoft.com/en-us/library/office/ff861657.aspx. a good tutorial if ThundBird work too must be found.
        /// </summary>
        /// <param name="identifier"></param>
        public IMailItem ReadMailById(string identifier)
        {
            throw new System.NotImplementedException("read mails is not supported any more");
        }

        /// <summary>
        /// returns weathet the used mail type supports display of html mails or not
        /// </summary>
        /// <returns></returns>
        public bool AreHtmlMailsSupported()
        {
            return _sender.HtmlMailSupported;
        }

        /// <summary>
        /// deletes a mail and move it into the trash folder
        /// </summary>
        /// <param name="mail"></param>
        /// <param name="forcePermanentDelete">if true, it will irreversibly delete the email and not move it into trash folder</param>
        public void DeleteMail(IMailItem mail, bool forcePermanentDelete)
        {
            throw new System.NotImplementedException("delete mails is not supported any more");
        }

        /// <summary>
        /// returns the default from address that will be shown in the mailclient
        /// </summary>
        public string DefaultFrom => Task.Run(() => (_smtpSender ?? _sender).GetDefaultAccountNameAsync()).GetAwaiter().GetResult();

        /// <summary>
        /// returns a list of folders located in the user inbox
        /// </summary>
        public string[] GetInboxFolders()
        {
            throw new System.NotImplementedException("read mails is not supported any more");
        }

        /// <summary>
        /// switches active mails folder in the mailclient for reading mails
        /// </summary>
        /// <param name="foldername"></param>
        public void SwitchFolderAndResetIteration(string foldername)
        {
            throw new System.NotImplementedException("read mails is not supported any more");
        }

        /// <summary>
        /// returns a list of availabe account in the mailclient the user may send mails with
        /// </summary>
        public string[] AvailableAccountNames
        {
            get
            {
                // For plain SMTP, OAuth accounts are listed too, since a send from such an address
                // is rerouted to the OAuth sender; the SMTP sender answers even after such a send.
                var senderNames = (Task.Run(() => (_smtpSender ?? _sender).GetAccountNamesAsync()).GetAwaiter().GetResult() ?? new string[0]).ToList();
                if (_smtpSender != null)
                {
                    senderNames.AddRange(MailAccountStorage.AccountList.Where(acc => acc is OAuthMailAccount).Select(acc => acc.MailAddress));
                }

                return senderNames.ToArray();
            }
        }

        /// <summary>
        /// In case the connectors is allowed to open a own preview window if needed, this should be set to true. othervise the system will try to send the mail directly in background.
        /// </summary>
        public bool AllowOwnPreviewWindow { get; set; }

        /// <summary>
        /// high order dlls may implement the simple mapi interface. if this interface is used, diplay mail is currently not supported.
        /// you can check if display mail is supported by using this method.
        /// </summary>
        public Boolean IsDisplayMailSupported()
        {
            // Simple MAPI is the only sender type reported as unable to display a mail.
            return !(_sender is SimpleMapiMailSender);
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// closes the connection to the mailclient and cleans its objects
        /// </summary>
        public void Close()
        {
            Dispose();
        }
    }
}
