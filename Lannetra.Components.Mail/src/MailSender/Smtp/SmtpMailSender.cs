/*
 * Sends mail through SMTP accounts held in MailAccountStorage. Each batch login creates an
 * InternalSmtpClient for the account of the From address, each send goes through that client, and
 * logout disconnects, disposes and clears it. Validation adds checks that the From address maps to
 * an SMTP account that has a user name and a password.
 */
using System.Linq;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.MailSender.Smtp
{
  internal class SmtpMailSender : BaseMailSender
  {
    public SmtpMailSender()
    {
      // The account list is refreshed when the sender is created; the account queries below read
      // from that storage.
      MailAccountStorage.UpdateList();
    }
    public override string Name => "SMTP";

    public override bool HtmlMailSupported => true;

    public override bool ReplyToSupported => true;

    public override bool UseInternalMailPreviewWindow => true;

    protected override Task<string[]> GetAccountNamesInternalAsync()
    {
      // Only SMTP accounts are listed, each under its mail address.
      return Task.FromResult(MailAccountStorage.AccountList
        .Where(acc => acc is SmtpMailAccount)
        .Select(acc => acc.MailAddress)
        .ToArray());
    }

    protected override Task<string> GetDefaultAccountNameInternalAsync()
    {
      var acc = MailAccountStorage.DefaultMailAccount;
      // A default account that is missing or isn't an SMTP account gives an empty string, not
      // null.
      return Task.FromResult(acc is SmtpMailAccount ? acc.MailAddress : "");
    }

    internal override async Task SendMailInternalAsync(IMailMessage message, bool displayBefore)
    {
      // Relies on the _client that LoginAsync created for this batch; the base class logs in
      // before the send loop.
      await _client.SendMail(message).ConfigureAwait(false);
    }

    internal override async Task LoginAsync(IMailAddress fromAddress)
    {
      // Each batch login creates a new client bound to the account of the batch's From address.
      // Without such an account there is nothing to log in to; the check of the message names it.
      if (!(MailAccountStorage.GetMailAccount(fromAddress) is SmtpMailAccount account))
        return;
      _client = new InternalSmtpClient(account, this);
      await _client.LoginAsync().ConfigureAwait(false);
    }

    internal override async Task LogoutAsync()
    {
      // _client is null when login returned early, or never ran because the From check failed, so
      // logout then does nothing.
      if (_client != null)
      {
        try
        {
          await _client.LogoutAsync().ConfigureAwait(false);
        }
        finally
        {
          // Logout runs before Dispose, so QUIT goes out on the still-open connection; a failed
          // logout still closes it.
          _client.Dispose();
          // Clearing the field lets the next batch create a fresh client and makes a repeated
          // logout a no-op.
          _client = null;
        }
      }
    }

    internal override void AdditionalValidateMailSteps(IMailMessage message)
    {
      // The From check is needed here because SMTP supports ReplyTo, so the base validation never
      // reads From.
      if (message.From == null)
        throw new MailMessageNotValidException("no mail address was set as 'from' address");

      var account = MailAccountStorage.GetMailAccount(message.From);
      if (account == null)
        throw new MailMessageNotValidException("no mail account found for mail address " + message.From.Address);

      if (!(account is SmtpMailAccount smtpAccount))
        throw new MailMessageNotValidException("mail account for mail address " + message.From.Address + " is not a SMTP account");

      // A user name and an encrypted password are both required, because LoginAsync always
      // authenticates with them when the server offers mechanisms.
      if (string.IsNullOrEmpty(smtpAccount.UserName) || smtpAccount.EncryptedPassword == null)
        throw new MailMessageNotValidException("mail account with mail address " + message.From.Address + " needs username and password to login");
    }

    /// <summary>
    /// Holds the client shared by LoginAsync, SendMailInternalAsync and LogoutAsync for the batch
    /// in progress.
    /// </summary>
    private InternalSmtpClient _client;
  }
}
