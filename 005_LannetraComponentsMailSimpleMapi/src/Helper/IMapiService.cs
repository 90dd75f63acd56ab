using System;
using static Lannetra.Components.Mail.SimpleMapi64Bridge.Helper.SimpleMapiHelper;

namespace Lannetra.Components.Mail.SimpleMapi64Bridge.Helper
{
    /// <summary>
    /// An abstraction over the native send call so the caller does not bind to MAPI32 directly.
    /// </summary>
    public interface IMapiService
    {
        /// <summary>
        /// Returns the MAPI result code; zero means success.
        /// </summary>
        uint SendMail(IntPtr lhSession, IntPtr ulUiParam, MapiMessage lpMessage, uint flFlags, uint ulReserved);
    }
}
