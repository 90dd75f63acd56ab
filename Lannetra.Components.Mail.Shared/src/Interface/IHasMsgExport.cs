/*
 * An optional capability holding a callback that receives exported message bytes;
 * SetMsgExportAction sets it.
 */
using System;

namespace Lannetra.Components.Mail.Shared.Interface
{
    public interface IHasMsgExport
    {
        Action<byte[]> MsgExportAction { get; set; }
    }
}
