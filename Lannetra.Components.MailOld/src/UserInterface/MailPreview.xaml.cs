namespace Lannetra.Components.MailOld.UserInterface
{
    using System.Windows;
    using Lannetra.Components.Mail.Interfaces;
    using ViewModel;

    /// <summary>
    /// Separate mail preview for mail clients without a window of their own; "Senden" (send) applies the
    /// changes to the mail and closes with DialogResult true.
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
