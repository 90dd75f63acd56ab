namespace Lannetra.Components.MailOld.UserInterface
{
    using System.Windows;
    using Lannetra.Components.Mail.Interfaces;
    using ViewModel;

    /// <summary>
    /// Eigene Vorschau einer E-Mail für Mailprogramme ohne eigenes Fenster; "Senden" übernimmt die
    /// Änderungen in die E-Mail und schließt mit DialogResult true.
    /// </summary>
    public partial class MailPreview : Window
    {
        public MailPreview(IMailToSend mail, string defaultClient)
        {
            this.InitializeComponent();
            this.DataContext = new MailPreviewViewModel(mail, defaultClient);
        }
    }
}
