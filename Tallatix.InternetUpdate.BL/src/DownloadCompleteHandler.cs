using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Prototyp des Eventhandlers für den DownloadCompleteEreignis.
    /// </summary>
    public delegate void DownloadCompleteHandler(Object sender, DownloadCompleteEventArgs e);
}
