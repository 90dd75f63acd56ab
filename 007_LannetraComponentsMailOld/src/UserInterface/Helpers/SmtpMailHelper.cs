namespace Lannetra.Components.MailOld.UserInterface.Helpers
{
    /// <summary>
    /// Öffnet den Dialog der SMTP-Konten der alten Schnittstelle.
    /// </summary>
    public class SmtpMailHelper
    {
        /// <summary>
        /// true, wenn der Benutzer die Konten gespeichert hat.
        /// </summary>
        public bool ShowConfigDialog()
        {
            return new MailConfigDialog().ShowDialog() == true;
        }
    }
}
