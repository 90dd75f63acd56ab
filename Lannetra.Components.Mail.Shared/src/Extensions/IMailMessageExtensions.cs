/*
 * Lets a caller attach a byte-array export callback to any IMailMessage, but only if the concrete
 * message also implements IHasMsgExport; otherwise it throws an ArgumentException that names the
 * action parameter.
 */
using System;
using Lannetra.Components.Mail.Shared.Interface;

namespace Lannetra.Components.Mail.Shared.Extensions
{
    public static class IMailMessageExtensions
    {
        public static void SetMsgExportAction(this IMailMessage message, Action<byte[]> msgExportAction)
        {
            if (message is IHasMsgExport msgExport)
            {
                msgExport.MsgExportAction = msgExportAction;
            }
            else
            {
                throw new ArgumentException("the IMailMessage does not support msgExportAction", nameof(msgExportAction));
            }
        }
    }
}
