using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Prototyp des Eventhandlers für den Abschluss der Verarbeitung.
    /// </summary>
    public delegate void AfterLastDownloadHandler(Object sender);
}
