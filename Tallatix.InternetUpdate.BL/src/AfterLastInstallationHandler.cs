using System;

namespace Tallatix.InternetUpdate.BL
{
    /// <summary>
    /// Prototyp des Eventhandlers für die Installation nach dem letztem Download.
    /// </summary>
    public delegate void AfterLastInstallationHandler(Object sender, AfterLastInstallationEventArgs e);
}
