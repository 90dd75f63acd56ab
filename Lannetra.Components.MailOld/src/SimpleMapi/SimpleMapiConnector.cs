using System;
using Lannetra.Components.Mail.Shared.Smapi;
using Lannetra.Components.MailOld.Tb64;
using SharedMessage = Lannetra.Components.Mail.Shared.Implementations.MailMessage;

namespace Lannetra.Components.MailOld.SimpleMapi
{
    /// <summary>
    /// Sending via Simple MAPI of the default mail client. On 32-bit Windows it calls MAPI32.DLL
    /// itself, on 64-bit Windows it goes through the bridge program like the Tb64Connector.
    /// </summary>
    public class SimpleMapiConnector : Tb64Connector
    {
        private readonly IntPtr _hwnd;
        private readonly string _profileName;

        public SimpleMapiConnector(IntPtr hwnd, string profileName)
        {
            _hwnd = hwnd;
            _profileName = profileName;
        }

        protected override uint SendMapi(SharedMessage message, bool display)
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return base.SendMapi(message, display);
            }

            var session = IntPtr.Zero;
            // MAPI_LOGON_UI (0x1), so that the mail client can let the user choose a profile.
            var logon = NativeMethods.MAPILogon(_hwnd, _profileName, null, 0x1, 0, ref session);
            if (logon != 0)
            {
                return (uint)logon;
            }
            try
            {
                using (var originator = new SimpleMapiMemoryHelper<SimpleMapiHelper.MapiRecipDesc>(SimpleMapiHelper.GetOriginators(message)))
                using (var recipients = new SimpleMapiMemoryHelper<SimpleMapiHelper.MapiRecipDesc>(SimpleMapiHelper.GetAllRecipients(message)))
                using (var attachments = new SimpleMapiMemoryHelper<SimpleMapiHelper.MapiFileDesc>(SimpleMapiHelper.GetAttachments(message)))
                {
                    var mapiMessage = SimpleMapiHelper.GetSmapiMessage(message, originator, recipients, attachments);
                    return (uint)NativeMethods.MAPISendMail(session, _hwnd, mapiMessage, display ? (int)SimpleMapiHelper.MapiDialog : 0, 0);
                }
            }
            finally
            {
                NativeMethods.MAPILogoff(session, _hwnd, 0, 0);
            }
        }
    }
}
