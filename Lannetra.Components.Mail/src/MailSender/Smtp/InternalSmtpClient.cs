/*
 * Wraps a MailKit SMTP client for one account. LoginAsync connects using the account's server,
 * port and security mode, then decrypts the password and authenticates. SendMail converts each
 * message to a MimeMessage and sends it, and LogoutAsync disconnects. All protocol traffic is
 * recorded into an in-memory stream, which is read back on failure for logging and to choose the
 * user-facing message. The certificate callback accepts a server certificate only when there are
 * no policy errors and logs the reason for any rejection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using MailKit;
using MailKit.Security;
using MimeKit;
using SmtpClient = MailKit.Net.Smtp.SmtpClient;

namespace Lannetra.Components.Mail.MailSender.Smtp
{
  internal class InternalSmtpClient : IDisposable
  {
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// The stream is never reset, so the log read on failure holds the whole session since
    /// construction.
    /// </summary>
    private readonly MemoryStream _loggerStream;
    private readonly ProtocolLogger _protocolLogger;
    private readonly SmtpMailAccount _account;
    private readonly SmtpClient _client;

    private readonly IMailSenderInformations _mailSender;

    public InternalSmtpClient(SmtpMailAccount account, IMailSenderInformations mailSender)
    {
      _account = account;
      _loggerStream = new MemoryStream();
      // false means the logger does not leave the stream open, so disposing the logger also closes
      // the stream.
      _protocolLogger = new ProtocolLogger(_loggerStream, false);
      _client = new SmtpClient(_protocolLogger);
      _mailSender = mailSender;
    }

    /// <summary>
    /// Sends an email using the specified SMTP client with authentication.
    /// </summary>
    /// <param name="message">The message to send.</param>
    /// <exception cref="Exception">Thrown when an error occurs while sending the email.</exception>
    public async Task SendMail(IMailMessage message)
    {
      // The conversion runs outside the try, so errors such as a missing attachment file are not
      // wrapped here but reach the caller's general handler.
      var mimeMessage = GetMimeMessage(message);
      try
      {
        await _client.SendAsync(mimeMessage).ConfigureAwait(false);
      }
      catch (Exception e)
      {
        var smtpLog = GetSmtpLog();
        var msg = $"error occured during send mail. SmtpLog: {smtpLog}";
        _logger.Error(msg, e);
        // The user-facing message depends on the protocol log. If the log contains the 535 reply,
        // the user is asked to check their credentials and try again; otherwise a general
        // send-error message is used.
        throw new TallatixMailException(smtpLog.Contains("535 Authentication credentials invalid") ? "Bitte prüfen Sie Ihre Zugangsdaten und versuchen Sie es erneut." : "Es ist ein Fehler während des Mailversands aufgetreten.", _mailSender, e);
      }
    }

    private static MimeMessage GetMimeMessage(IMailMessage mail)
    {
      var mimeMessage = new MimeMessage();
      // From is used without a null check; the SMTP sender's validation rejects messages without
      // From before any send.
      mimeMessage.From.Add(ParseMailAddressWithSquareBrackets(mail.From));
      
      if (mail.To != null)
      {
        foreach (var address in mail.To)
        {
          mimeMessage.To.Add(ParseMailAddressWithSquareBrackets(address));
        }
      }
      if (mail.Cc != null)
      {
        foreach (var address in mail.Cc)
        {
          mimeMessage.Cc.Add(ParseMailAddressWithSquareBrackets(address));
        }
      }
      if (mail.Bcc != null)
      {
        foreach (var address in mail.Bcc)
        {
          mimeMessage.Bcc.Add(ParseMailAddressWithSquareBrackets(address));
        }
      }
      if (mail.ReplyTo != null)
      {
        mimeMessage.ReplyTo.Add(ParseMailAddressWithSquareBrackets(mail.ReplyTo));
      }
      mimeMessage.Subject = mail.Subject;
      
      var body = new BodyBuilder();
      // HTML takes precedence, so a message with both HtmlMessage and Message set is sent as HTML
      // only.
      if (!string.IsNullOrEmpty(mail.HtmlMessage))
      {
        body.HtmlBody = mail.HtmlMessage;
      }
      else
      {
        body.TextBody = mail.Message;
      }

      if (mail.Attachments != null)
      {
        foreach (var attachment in mail.Attachments)
        {
          // BodyBuilder loads each attachment from its file path at this point.
          body.Attachments.Add(attachment.FilePath);
        }
      }

      mimeMessage.Body = body.ToMessageBody();
      return mimeMessage;
    }

    private static MailboxAddress ParseMailAddressWithSquareBrackets(IMailAddress address)
    {
      var str = address.Address;
      // For example, "Display Name <box@domain>" gives the name "Display Name" and the address
      // "box@domain"; the lazy name group together with \s* leaves no trailing space before the
      // bracket.
      var regex = new System.Text.RegularExpressions.Regex(@"^(?<Name>.+?)\s*<(?<Email>.+?)>$");
      var match = regex.Match(str);
      if (match.Success)
      {
        var name = match.Groups["Name"].Value;
        var email = match.Groups["Email"].Value;
        return new MailboxAddress(name.Trim(), email.Trim());
      }

      // Addresses without angle brackets fall back to the separate DisplayName and Address
      // properties, both trimmed.
      return new MailboxAddress(address.DisplayName.Trim(), address.Address.Trim());
    }

    /// <summary>
    /// Performs the authentication process for the SMTP client.
    /// </summary>
    public async Task LoginAsync()
    {
      _logger.Info("login to smtp started");
      _logger.Info($"SSLProtocols: {_client.SslProtocols}");
      // The callback is set before connecting, so it governs the TLS handshake that ConnectAsync
      // performs.
      _client.ServerCertificateValidationCallback = MySslCertificateValidationCallback;
      // The match is case-sensitive: "STARTTLS" selects StartTls, "SSL" or "SSL/TLS" selects
      // SslOnConnect, and any other value, including "starttls" or null, selects Auto.
      var secureSocketOption = _account.SecureMethod switch
      {
        "STARTTLS" => SecureSocketOptions.StartTls,
        "SSL" or "SSL/TLS" => SecureSocketOptions.SslOnConnect,
        _ => SecureSocketOptions.Auto
      };

      try
      {
        _client.Timeout = 10_000; // 10 seconds
        // A non-numeric Port makes int.Parse throw, and that error is wrapped below together with
        // the SMTP log.
        await _client.ConnectAsync(_account.Server, int.Parse(_account.Port), secureSocketOption).ConfigureAwait(false);
        var pw = PasswordHelper.DecryptPassword(_account.EncryptedPassword);
        try
        {
          _logger.Info("supported auth-methods returned from mailserver: " + string.Join(", ", _client.AuthenticationMechanisms));
          // Removing NTLM from the advertised set keeps AuthenticateAsync from choosing it; if
          // NTLM was the only mechanism, the set becomes empty and authentication is skipped.
          if (_client.AuthenticationMechanisms.Contains("NTLM"))
          {
            _logger.Log(LogLevel.Info, "remove NTLM from auth-methods, because it is deprecated");
            _client.AuthenticationMechanisms.Remove("NTLM");
          }

          // When the server advertises no mechanisms, the connection stays unauthenticated and
          // sending goes ahead without a login.
          if (_client.AuthenticationMechanisms.Any())
          {
            await _client.AuthenticateAsync(_account.UserName, pw).ConfigureAwait(false);
          }
        }
        catch (AuthenticationException e)
        {
          // Only a reply starting with 535 becomes the account-login message; any other failure is
          // wrapped with the SMTP log below.
          if (e.Message.StartsWith("535"))
          {
            throw new TallatixMailException("Die Anmeldung bei Ihrem Konto ist fehlgeschlagen", _mailSender, e);
          }
          // Any other AuthenticationException falls through to the general handler below and is
          // wrapped together with the log.
          throw;
        }
      }
      catch (TallatixMailException ex)
      {
        _logger.Error(ex);
        throw;
      }
      catch (Exception e)
      {
        var smtpLog = GetSmtpLog();
        var msg = $"error occured during connection. SmtpLog: {smtpLog}";
        // The exception message carries the full protocol log, not just the text that is logged.
        _logger.Error(msg);
        throw new TallatixMailException(msg, _mailSender, e);
      }
    }

    /// <summary>
    /// This method is used to log out from the SMTP client by disconnecting it.
    /// </summary>
    public async Task LogoutAsync()
    {
      try
      {
        // true sends QUIT before closing the connection.
        await _client.DisconnectAsync(true).ConfigureAwait(false);
      }      
      catch (Exception e)
      {
        throw new TallatixMailException("error occured during logout from smtp server", _mailSender, e);
      }
    }

    private string GetSmtpLog()
    {
      // ToArray returns the whole buffer, whatever the stream's current position.
      return Encoding.UTF8.GetString(_loggerStream.ToArray());
    }

    private static bool MySslCertificateValidationCallback(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
      // A rejection makes the TLS handshake fail, so ConnectAsync throws, and LoginAsync wraps
      // that error with the SMTP log.
      if (sslPolicyErrors == SslPolicyErrors.None)
      {
        return true;
      }

      var hostname = (string)sender;

      // Check for no certificate
      if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
      {
        _logger.Log(LogLevel.Warn, "The SSL certificate was not available for " + hostname);
        return false;
      }

      // Check for hostname mismatch
      if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
      {
        // The simple name is used when the certificate is an X509Certificate2; otherwise the full
        // Subject is used.
        var remoteCertificate2 = certificate as X509Certificate2;
        var certName = remoteCertificate2 != null
          ? remoteCertificate2.GetNameInfo(X509NameType.SimpleName, false)
          : certificate.Subject;
        _logger.Log(LogLevel.Warn, "The Common Name for the SSL certificate did not match " + hostname + ". Instead, it was " + certName + ".");
        return false;
      }

      // Check for certificate chain errors
      _logger.Log(LogLevel.Warn, "The SSL certificate for the server could not be validated for the following reasons:");

      foreach (var element in chain.ChainElements)
      {
        // Elements without any status entries passed validation and are left out of the log.
        if (element.ChainElementStatus.Length == 0)
        {
          continue;
        }

        _logger.Log(LogLevel.Warn, "• " + element.Certificate.Subject);
        foreach (var status in element.ChainElementStatus)
        {
          _logger.Log(LogLevel.Warn, "\t• " + status.StatusInformation);
        }
      }

      return false;
    }

    public void Dispose()
    {
      // The client goes first, then the logger, which also closes the stream; disposing a
      // MemoryStream a second time has no effect.
      _client.Dispose();
      _protocolLogger.Dispose();
      _loggerStream.Dispose();
    }
  }
}
