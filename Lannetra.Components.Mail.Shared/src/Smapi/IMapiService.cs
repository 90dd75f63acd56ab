/*
 * Wraps the native simple MAPI send call behind an interface; the returned code is zero on success
 * and otherwise a MAPI error number.
 */
using System;
using static Lannetra.Components.Mail.Shared.Smapi.SimpleMapiHelper;

namespace Lannetra.Components.Mail.Shared.Smapi
{
    public interface IMapiService
    {
        uint SendMail(IntPtr lhSession, IntPtr ulUiParam, MapiMessage lpMessage, uint flFlags, uint ulReserved);
    }
}
