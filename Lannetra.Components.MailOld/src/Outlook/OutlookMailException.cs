#region Using Directives

using System;
using Lannetra.Components.MailOld.Generic;

#endregion

namespace Lannetra.Components.MailOld.Outlook;

/// <summary>
/// Mail exception.
/// </summary>
public class OutlookMailException : MailException
{
    /// <inheritdoc />
    public OutlookMailException(string message)
        : base(message)
    {
    }

    /// <inheritdoc />
    public OutlookMailException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
