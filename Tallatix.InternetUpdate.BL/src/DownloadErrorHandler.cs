using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Prototyp des Eventhandlers für das DownloadError-Ereignis.
    /// </summary>
    public delegate void DownloadErrorHandler(Object sender, DownloadErrorEventArgs e);
}
