/*
 * The console entry point of a separate bridge process. It decodes a mail passed on the command
 * line and marshals the originator, recipients and attachments into unmanaged MAPI arrays. It then
 * calls MAPISendMail and prints the numeric status code to standard output. The three memory
 * helpers are disposed only after SendMail returns, which keeps the pointers inside mapiMessage
 * valid during the native call.
 */
using System;
using System.Text;
using Lannetra.Components.Mail.Shared.Smapi;
using Microsoft.Win32;
using Newtonsoft.Json;
using static Lannetra.Components.Mail.Shared.Smapi.SimpleMapiHelper;

namespace Lannetra.Components.Mail.SimpleMapi64Bridge
{
    internal static class SendMailHelper
    {
        /// <summary>
        /// Entry point. args[0] is Base64 of UTF-8 JSON for a SimpleMapiMailMessage and args[1] is
        /// "true" or "false", the sender's displayBefore (true shows the mail client's dialog); a
        /// missing argument throws before any mail call.
        /// </summary>
        private static void Main(string[] args)
        {
            // When the per-user registry value is "1", the process waits for a line on standard
            // input before and after sending, which keeps the console window open.
            var debugMode = ReadDebugMode();
            if (debugMode)
                Console.ReadLine();

            var byteArray = Convert.FromBase64String(args[0]);
            var message = JsonConvert.DeserializeObject<SimpleMapiMailMessage>(Encoding.UTF8.GetString(byteArray)).ToIMailMessage();

            var displayBefore = bool.Parse(args[1]);
            using (var originator = new SimpleMapiMemoryHelper<MapiRecipDesc>(SimpleMapiHelper.GetOriginators(message)))
            using (var all = new SimpleMapiMemoryHelper<MapiRecipDesc>(SimpleMapiHelper.GetAllRecipients(message)))
            using (var attachments = new SimpleMapiMemoryHelper<MapiFileDesc>(SimpleMapiHelper.GetAttachments(message)))
            {
                var mapiMessage = SimpleMapiHelper.GetSmapiMessage(message, originator, all, attachments);

                // Session and parent window are both zero, so MAPI logs on by itself or shows its
                // logon dialog, and any dialog has no owner. MapiDialog is passed only when
                // displayBefore is true; otherwise no compose window is shown.
                Console.WriteLine(new MapiService().SendMail(IntPtr.Zero, IntPtr.Zero, mapiMessage,
                    displayBefore ? MapiDialog : 0, 0));

                if (debugMode)
                    Console.ReadLine();
            }
        }

        private static bool ReadDebugMode()
        {
            using var currentUser = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            using var mailClientKey = currentUser.OpenSubKey("Software\\Tallatix\\MailClient");
            // A missing key or value yields null, which is not "1", so debug mode is off by
            // default; a value that is not a string makes this cast throw.
            var debugMode = (string)mailClientKey?.GetValue("showSimpleMapi64Window");
            return debugMode == "1";
        }
    }
}
