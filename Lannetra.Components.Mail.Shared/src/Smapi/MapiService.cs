using System;
using System.Runtime.InteropServices;

namespace Lannetra.Components.Mail.Shared.Smapi
{
    /// <summary>
    /// A thin wrapper around MAPISendMail, kept behind IMapiService so the native call can be
    /// replaced.
    /// </summary>
    public class MapiService : IMapiService
    {
        /// <summary>
        /// MAPISendMail sends an Vim/MAPI message with attachments and displays both a logon and a 
        /// message composition dialog.
        /// If the user is already logged onto a Vim/MAPI session with a profile and the lpSession 
        /// parameter is set to contain a valid Vim/MAPI session,  a send note or form dialog appears. 
        /// Otherwise the Vim/MAPI logon dialog appears. 
        /// Vim/MAPI must be installed for this function to be successful. 
        /// </summary>
        /// <param name="lhSession">
		/// Contains a valid Vim/MAPI session or is   0. 
        /// If it contains 0, the function either displays the logon dialog
        /// or attempts a silent logon using the default profile. 
        /// If it contains a valid MAPI session, the function does not log off before exiting.
        /// </param>
        /// <param name="ulUiParam">
        /// Parent window handle. If is NULL, the dialog box
        /// is modeless, or no parent is specified.
        /// </param>
        /// <param name="lpMessage">
        /// Points to a MapiMessage structure that defines a MAPI message.
        /// </param>
        /// <param name="flFlags">
        /// <list type="bullet">
        /// <item><description>MAPI_LOGON_UI: Sets the UI_AVAILABLE flag, and displays a logon dialog.</description></item>
        /// <item><description>MAPI_DIALOG: Sets the UI_AVAILABLE flag to display a send note or form dialog.</description></item>
        /// <item><description>MAPI_FORCE_DOWNLOAD: Instructs MAPI to download new mail before displaying the send note or form dialog.</description></item>
        /// </list>
        /// </param>
        /// <param name="ulReserved">Reserved; must be zero.</param>
        /// <returns>
        /// Returns zero on success, otherwise a non-zero value is  returned.
        /// </returns>
        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern uint MAPISendMail(
            IntPtr lhSession,
            IntPtr ulUiParam,
            SimpleMapiHelper.MapiMessage lpMessage,
            uint flFlags,
            uint ulReserved);

        /// <summary>
        /// Forwards the call unchanged. The MapiMessage and the buffers it points to must stay
        /// valid until this returns.
        /// </summary>
        public uint SendMail(IntPtr lhSession, IntPtr ulUiParam, SimpleMapiHelper.MapiMessage lpMessage,
            uint flFlags, uint ulReserved)
        {
            return MAPISendMail(lhSession, ulUiParam, lpMessage, flFlags, ulReserved);
        }
    }
}
