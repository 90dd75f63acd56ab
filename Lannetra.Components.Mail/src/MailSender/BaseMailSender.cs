/*
 * Gives mail senders one shared flow for sending and for reading account names, with the
 * synchronous methods blocking on their async versions. Single and multiple sends both go through
 * one batch routine. It checks that all messages share one From address and logs in once with that
 * address. Then it validates, optionally previews, optionally exports and sends each message in
 * order, and it logs out whether or not sending succeeded. Other errors are wrapped in the mail
 * exception type with the sender attached, and subclasses supply the name, the capability flags,
 * the account lookups, login, send and logout, plus any extra validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.UI;
using VALVAVEL.Core.Diagnostics.LoggingV4;

namespace Lannetra.Components.Mail.MailSender
{
  public abstract class BaseMailSender : IMailSender, IMailSenderInformations, IMailSenderAsync
  {
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <inheritdoc/>
    /// <remarks>
    /// This method is just a workaround for older applications. The async method is the main method.
    /// </remarks> 
    public string[] GetAccountNames()
    {
      // The async call runs on a thread-pool task, and the caller's thread blocks on it;
      // GetAwaiter().GetResult() rethrows the original exception rather than an
      // AggregateException.
      return Task.Run(async () => await GetAccountNamesAsync().ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    /// <remarks>
    /// This method is just a workaround for older applications. The async method is the main method.
    /// </remarks> 
    public string GetDefaultAccountName()
    {
      return Task.Run(async () => await GetDefaultAccountNameAsync().ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    /// <remarks>
    /// This method is just a workaround for older applications. The async method is the main method.
    /// </remarks> 
    public void SendMail(IMailMessage message, bool displayBefore = true)
    {
      Task.Run(async () => await SendMailAsync(message, displayBefore).ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    /// <remarks>
    /// This method is just a workaround for older applications. The async method is the main method.
    /// </remarks> 
    public void SendMails(IMailMessage[] messages)
    {
      Task.Run(async () => await SendMailsAsync(messages).ConfigureAwait(false)).ConfigureAwait(false).GetAwaiter().GetResult();
    }

    /// <inheritdoc/>
    public async Task SendMailAsync(IMailMessage message, bool displayBefore)
    {
      // A single send becomes a one-element batch, so it gets the same login, validation and
      // logout as a multi-send.
      await SendMailTuples(new (IMailMessage message, bool displayBefore)[] {(message, displayBefore)})
        .ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public async Task SendMailsAsync(IEnumerable<IMailMessage> messages)
    {
      // Batch sends always pass false for displayBefore, so no message in a batch gets a preview
      // or a send dialog.
      await SendMailTuples(messages.Select(msg => (msg, false))).ConfigureAwait(false);
    }
    private async Task SendMailTuples(IEnumerable<(IMailMessage message, bool displayBefore)> tuples)
    {
      try
      {
        // The sequence is materialised once so that the From check, the login address and the send
        // loop all see the same messages.
        var tuplesList = tuples.ToList();
        // This uses plain string equality on the addresses, so addresses that differ only in case
        // count as different and are rejected. An empty batch passes this check and then fails at
        // First() with InvalidOperationException, which is wrapped as an unknown error.
        if (tuplesList.Select(t => t.message.From?.Address).Distinct().Count() > 1) { throw new TallatixMailException("All messages must have the same 'From' address."); }

        // One login covers the whole batch, using the From address of the first message, which the
        // check above makes the same for every message.
        await LoginAsync(tuplesList.First().message.From).ConfigureAwait(false);
        foreach (var (message, displayBefore) in tuplesList)
        {
          ValidateMailMessage(message);

          // Both conditions must hold: the caller asks for a preview and the concrete sender uses
          // the internal preview window.
          if (displayBefore && UseInternalMailPreviewWindow)
          {
            if (!string.IsNullOrEmpty(message.HtmlMessage))
            {
              throw new TallatixMailException("internal mail preview is only available for raw text mails (no html)", this);
            }

            if (!UiHelper.DisplayMail(message as MailMessage, Name))
            {
              throw new TallatixMailException("internal mail preview was cancelled by user. No mail was sent", this);
            }
          }

          // export to msg if it is supported 
          if (message is IHasMsgExport msg && msg.MsgExportAction != null)
          {
            var bytes = MsgExportHelper.ExportToMsg(message);
            msg.MsgExportAction(bytes);
          }

          // displayBefore is passed on as well, so a concrete sender can show its own dialog
          // before sending.
          await SendMailInternalAsync(message, displayBefore).ConfigureAwait(false);
        }
      }
      catch (TallatixMailException)
      {
        // Mail exceptions, including the validation and preview ones thrown above, pass through
        // unchanged.
        throw;
      }
      catch (Exception e)
      {
        throw new TallatixMailException("an unknown error occurred while sending mail", this, e);
      }
      finally
      {
        // Logout also runs when the From check failed before any login, so every LogoutAsync
        // implementation must cope with being called without a successful login.
        await LogoutAsync().ConfigureAwait(false);
      }
    }

    /// <inheritdoc/>
    public async Task<string[]> GetAccountNamesAsync()
    {
      try
      {
        var result = await GetAccountNamesInternalAsync().ConfigureAwait(false);
        // A null result is logged as an empty list but is still returned as null to the caller.
        _logger.Debug($"get account names for '{Name}' returned: " + string.Join(
                        "; ", result ?? new string[0]));
        return result;
      }
      catch (TallatixMailException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new TallatixMailException("an unknown error occurred while reading account names", this, e);
      }
    }

    /// <inheritdoc/>
    public async Task<string> GetDefaultAccountNameAsync()
    {
      try
      {
        var result = await GetDefaultAccountNameInternalAsync().ConfigureAwait(false);
        _logger.Debug($"get default account for '{Name}' returned: " + result);
        return result;
      }
      catch (TallatixMailException)
      {
        throw;
      }
      catch (Exception e)
      {
        throw new TallatixMailException("an unknown error occurred while reading default account name", this, e);
      }
    }

    public abstract string Name { get; }

    public abstract bool HtmlMailSupported { get; }

    public abstract bool ReplyToSupported { get; }

    public abstract bool UseInternalMailPreviewWindow { get; }

    protected abstract Task<string[]> GetAccountNamesInternalAsync();
    protected abstract Task<string> GetDefaultAccountNameInternalAsync();

    internal void ValidateMailMessage(IMailMessage message)
    {
      // These checks run in order, and the first one that fails throws, so later checks can rely
      // on the message being non-null and having recipients.
      if (message == null)
        throw new MailMessageNotValidException("mail message should not be null");

      if (message.To == null || message.To.Length == 0)
        throw new MailMessageNotValidException("no recipients defined in the mail message");

      if (!HtmlMailSupported && !string.IsNullOrEmpty(message.HtmlMessage))
        throw new MailMessageNotValidException(Name + " does not support html messages");

      // A ReplyTo is accepted by senders without ReplyTo support when its address equals the From
      // address, so setting ReplyTo to the sender's own address passes.
      if (!ReplyToSupported && message.ReplyTo != null && !message.ReplyTo.Address.Equals(message.From.Address))
        throw new MailMessageNotValidException(Name + " does not support ReplyTo");

      AdditionalValidateMailSteps(message);
    }

    /// <summary>
    /// A hook for subclass checks; it runs only after every base check has passed.
    /// </summary>
    internal virtual void AdditionalValidateMailSteps(IMailMessage message)
    {
    }

    /// <summary>
    /// Called once for each message, between the one LoginAsync and the one LogoutAsync of its
    /// batch.
    /// </summary>
    internal abstract Task SendMailInternalAsync(IMailMessage message, bool displayBefore);
    internal abstract Task LoginAsync(IMailAddress fromAddress);
    internal abstract Task LogoutAsync();
  }
}
