/*
 * Chooses a concrete mail sender from the sending account's type at login, then forwards sending,
 * logout and extra validation to it through dynamic dispatch. Account names and the default
 * account come from MailAccountStorage. LoginAsync must run first, because SendMailInternalAsync
 * and AdditionalValidateMailSteps call into _mailSender, and only LoginAsync sets it.
 */
using Lannetra.Components.Mail.Factory;
using Lannetra.Components.Mail.Shared.Enums;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using System.Linq;
using System.Threading.Tasks;

namespace Lannetra.Components.Mail.MailSender.GenericOnlineMail
{
    internal class GenericOnlineMailSender : BaseMailSender
    {
        /// <summary>
        /// Typed as object and called through dynamic, so member names are resolved at runtime
        /// against the factory's sender; each login replaces it.
        /// </summary>
        private object _mailSender;
        public override string Name => "Generic online mail sender";

        public override bool HtmlMailSupported => true;

        public override bool ReplyToSupported => true;

        public override bool UseInternalMailPreviewWindow => true;

        protected override Task<string[]> GetAccountNamesInternalAsync()
        {
            return Task.FromResult(MailAccountStorage.AccountList.Select(acc => acc.MailAddress).ToArray());
        }

        protected override Task<string> GetDefaultAccountNameInternalAsync()
        {
            // Yields an empty string when no default account is stored.
            return Task.FromResult(MailAccountStorage.DefaultMailAccount?.MailAddress ?? "");
        }

        internal async override Task SendMailInternalAsync(IMailMessage message, bool displayBefore)
        { 
            await ((dynamic)_mailSender).SendMailInternalAsync(message, displayBefore).ConfigureAwait(false);
        }

        internal async override Task LoginAsync(IMailAddress fromAddress)
        {
            IMailAccount account = MailAccountStorage.GetMailAccount(fromAddress);
            
            // SMTP accounts map to the SmtpAsync sender and OAuth accounts to the Exchange sender.
            // Any other account type throws before _mailSender is reassigned, so a sender from an
            // earlier login stays in place.
            MailSenderType type = account switch
            {
                SmtpMailAccount => MailSenderType.SmtpAsync,
                OAuthMailAccount => MailSenderType.Exchange,
                _ => throw new TallatixMailException($"could not send mail. From address must be SMTP or OAuth2", null)
            };
            
            _mailSender = MailSenderFactory.GetAsyncMailSender(type);

            await ((dynamic)_mailSender).LoginAsync(fromAddress).ConfigureAwait(false);
        }

        internal async override Task LogoutAsync()
        {
            // Skips the call when LoginAsync never assigned a sender.
            if (_mailSender != null)
                await ((dynamic)_mailSender).LogoutAsync().ConfigureAwait(false);
        }

        internal override void AdditionalValidateMailSteps(IMailMessage message)
        {
            ((dynamic)_mailSender).AdditionalValidateMailSteps(message);
        }

    }
}
