namespace Lannetra.Components.MailOld.UserInterface.Helpers
{
    /// <summary>
    /// Opens the SMTP accounts dialog of the old interface.
    /// </summary>
    public class SmtpMailHelper
    {
        /// <summary>
        /// true if the user saved the accounts.
        /// </summary>
        public bool ShowConfigDialog()
        {
            return new MailConfigDialog().ShowDialog() == true;
        }
    }
}
