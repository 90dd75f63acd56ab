using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Lannetra.Components.Mail.Interfaces;
using Lannetra.Components.Mail.Shared.Smapi;
using Lannetra.Components.MailOld.Generic;
using Lannetra.Components.MailOld.Interfaces;
using Microsoft.Win32;
using VALVAVEL.Core.Diagnostics.LoggingV4;
using SharedAddress = Lannetra.Components.Mail.Shared.Implementations.MailAddress;
using SharedAttachment = Lannetra.Components.Mail.Shared.Implementations.MailAttachment;
using SharedMessage = Lannetra.Components.Mail.Shared.Implementations.MailMessage;

namespace Lannetra.Components.MailOld.Tb64
{
    /// <summary>
    /// Simple MAPI for a 64-bit Thunderbird: the mail goes through the bridge program
    /// Lannetra.Components.Mail.SimpleMapi64Bridge.exe, which calls MAPISendMail in a 64-bit process.
    /// Simple MAPI supports neither HTML nor a reply-to address.
    /// </summary>
    public class Tb64Connector : IMailConnector
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        public void SendMail(IMailItem mail)
        {
            Send(mail, false);
        }

        /// <summary>
        /// Shows the mail in the mail client's window (dialog flag of MAPISendMail).
        /// </summary>
        public void DisplayMail(IMailItem mail)
        {
            Send(mail, true);
        }

        protected virtual uint SendMapi(SharedMessage message, bool display)
        {
            return SendWithBridge(message, display);
        }

        private void Send(IMailItem mail, bool display)
        {
            var message = ToSharedMessage(mail);
            var result = SendMapi(message, display);
            if (result != 0)
            {
                SimpleMapiHelper.MapiErrorCodes.TryGetValue(result, out var text);
                throw new MailException(MailMessages.smapi_send_error + (text ?? result.ToString()));
            }
            Log.Info("mail was sent with simple mapi");
        }

        internal static SharedMessage ToSharedMessage(IMailItem mail)
        {
            Func<IMailAddress, Mail.Shared.Interface.IMailAddress> address = a => new SharedAddress(a.Address, a.DisplayName);
            return new SharedMessage
            {
                From = mail.From == null ? null : address(mail.From),
                To = (mail.To ?? new IMailAddress[0]).Select(address).ToArray(),
                Cc = (mail.Cc ?? new IMailAddress[0]).Select(address).ToArray(),
                Bcc = (mail.Bcc ?? new IMailAddress[0]).Select(address).ToArray(),
                Subject = mail.Subject,
                Message = mail.Message,
                Attachments = (mail.Attachments ?? new IMailAttachment[0]).Select(a => (Mail.Shared.Interface.IMailAttachment)new SharedAttachment(a.FileName)).ToArray()
            };
        }

        /// <summary>
        /// Starts the bridge program from the program folder; it outputs the MAPI return value.
        /// </summary>
        private static uint SendWithBridge(SharedMessage message, bool display)
        {
            var json = Newtonsoft.Json.JsonConvert.SerializeObject(new SimpleMapiMailMessage(message));
            var text = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
            var showWindow = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Tallatix\MailClient")?.GetValue("showSimpleMapi64Window") as string;
            var startInfo = new ProcessStartInfo
            {
                FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lannetra.Components.Mail.SimpleMapi64Bridge.exe"),
                Arguments = $"\"{text}\" \"{display}\"",
                UseShellExecute = false,
                RedirectStandardOutput = true,
                CreateNoWindow = showWindow != "1"
            };
            using (var process = Process.Start(startInfo))
            {
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return uint.TryParse(output.Trim(), out var result) ? result : SimpleMapiConstants.MAPI_E_FAILURE;
            }
        }

        public IMailItem ReadReverseNextMailInfo() => throw new NotSupportedException();

        public IMailItem ReadMailById(string identifier) => throw new NotSupportedException();

        public bool AreHtmlMailsSupported() => false;

        public bool IsDisplayMailSupported() => true;

        public bool IsReplyToSupported() => false;

        public void DeleteMail(IMailItem mail, bool forcePermanentDelete) => throw new NotSupportedException();

        public string DefaultFrom => null;

        public string[] GetInboxFolders() => throw new NotSupportedException();

        public void SwitchFolderAndResetIteration(string foldername) => throw new NotSupportedException();

        public string[] AvailableAccountNames => new string[0];

        public bool AllowOwnPreviewWindow { get; set; }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
