/*
 * Sends mail through Simple MAPI, either in process through an IMapiService or, on a 64-bit
 * operating system, through a separate bridge executable. The bridge gets the message as a
 * command-line argument and prints a numeric result code. A result of 0 is logged as success, and
 * any other code becomes a mail exception with a text taken from the error table. Login and logout
 * do nothing, and both account queries return null.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using Lannetra.Components.Mail.Helper;
using Lannetra.Components.Mail.Shared.Exceptions;
using Lannetra.Components.Mail.Shared.Helper;
using Lannetra.Components.Mail.Shared.Interface;
using Lannetra.Components.Mail.Shared.Smapi;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using Microsoft.Win32;

namespace Lannetra.Components.Mail.MailSender.Smapi
{
  internal class SimpleMapiMailSender : BaseMailSender
  {
    private readonly IMapiService _mapiService;
    /// <summary>
    /// When true, the in-process path is used even on a 64-bit operating system; only the internal
    /// constructor can set it.
    /// </summary>
    private readonly bool _force32Bit;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public SimpleMapiMailSender() : this(new MapiService())
    {
    }

    internal SimpleMapiMailSender(IMapiService mapiService, bool force32Bit = false)
    {
      _mapiService = mapiService;
      _force32Bit = force32Bit;
    }

    public override string Name => "SimpleMAPI";

    public override bool HtmlMailSupported => false;

    public override bool ReplyToSupported => false;

    public override bool UseInternalMailPreviewWindow => false;

    protected override Task<string[]> GetAccountNamesInternalAsync()
    {
      return Task.FromResult<string[]>(null);
    }

    protected override Task<string> GetDefaultAccountNameInternalAsync()
    {
      return Task.FromResult<string>(null);
    }

    internal override Task SendMailInternalAsync(IMailMessage message, bool displayBefore)
    {
      uint result;
      // For example, a 64-bit OS with _force32Bit false takes the bridge, while a 32-bit OS, or
      // _force32Bit true, calls the MAPI service directly.
      if (!_force32Bit && Environment.Is64BitOperatingSystem)
      {
        result = SendMailWith64Bridge(message, displayBefore);
      }
      else
      {
        // The message built from the three helpers is used only inside these using blocks, which
        // dispose the helpers after SendMail returns.
        using (var originatorAllocator = new SimpleMapiMemoryHelper<SimpleMapiHelper.MapiRecipDesc>(SimpleMapiHelper.GetOriginators(message)))
        using (var recipientAllocator = new SimpleMapiMemoryHelper<SimpleMapiHelper.MapiRecipDesc>(SimpleMapiHelper.GetAllRecipients(message)))
        using (var attachmentAllocator = new SimpleMapiMemoryHelper<SimpleMapiHelper.MapiFileDesc>(SimpleMapiHelper.GetAttachments(message)))
        {
          var smapiMsg = SimpleMapiHelper.GetSmapiMessage(message, originatorAllocator, recipientAllocator, attachmentAllocator);
          // displayBefore picks the MapiDialog flag, so the MAPI client shows its send dialog;
          // otherwise no flags are passed.
          result = _mapiService.SendMail(IntPtr.Zero, IntPtr.Zero, smapiMsg, displayBefore ? SimpleMapiHelper.MapiDialog : 0, 0);
        }
      }

      if (result == 0)
      {
        _logger.Info("mail was sent successfully with " + Name);
      }
      else
      {
        // A code that is missing from the table is reported by its number, for example "MAPI error
        // 12345".
        throw new TallatixMailException("Error while sending mail: " + (SimpleMapiHelper.MapiErrorCodes.TryGetValue(result, out var errorText) ? errorText : "MAPI error " + result), this);
      }
      return Task.CompletedTask;
    }

    internal override Task LoginAsync(IMailAddress fromAddress)
    {
      return Task.CompletedTask;
    }

    internal override Task LogoutAsync()
    {
      return Task.CompletedTask;
    }

    private uint SendMailWith64Bridge(IMailMessage message, bool displayBefore)
    {
      // The message is serialised to JSON and then Base64-encoded; the Base64 alphabet has no
      // quotes or spaces, so it fits in one quoted argument.
      var jsonString = Newtonsoft.Json.JsonConvert.SerializeObject(new SimpleMapiMailMessage(message));
      var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonString));
      // Only the value "1" shows the bridge's window; a missing value or any other value hides it.
      MailRegistryHelper.TryGetValue(RegistryHive.CurrentUser, "SOFTWARE\\Tallatix\\MailClient", "showSimpleMapi64Window", out string showWindowsEntry);

      var procStartInfo = new ProcessStartInfo();
      procStartInfo.FileName = "Lannetra.Components.Mail.SimpleMapi64Bridge.exe";
      // The second argument is the bool's text, "True" or "False".
      procStartInfo.Arguments = $"\"{text}\" \"{displayBefore}\"";
      procStartInfo.UseShellExecute = false;
      // Standard output is redirected so that the result code can be read below.
      procStartInfo.RedirectStandardOutput = true;
      procStartInfo.CreateNoWindow = showWindowsEntry != "1";

      using (var proc = Process.Start(procStartInfo))
      {
        if (proc == null)
        {
          throw new TallatixMailException("Error starting x64Bridge process: Process is null", this);
        }

        proc.WaitForExit();
        // Output that doesn't parse as an unsigned integer, such as empty output, is treated as
        // MAPI_E_FAILURE, which the caller then raises as an error.
        return uint.TryParse(proc.StandardOutput.ReadToEnd().Trim(), out uint result) ? result : SimpleMapiConstants.MAPI_E_FAILURE;
      }
    }
  }
}
