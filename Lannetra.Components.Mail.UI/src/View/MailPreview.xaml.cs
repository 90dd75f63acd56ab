/*
 * Shows a mail preview whose view model is built from the message and sender name. No code here
 * sets DialogResult, so a plain close gives false.
 */
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.UI.ViewModel;
using System.Windows;

namespace Lannetra.Components.Mail.UI.View;

/// <summary>
/// Interaction logic for MailPreview.xaml
/// </summary>
public partial class MailPreview : Window
{
    public MailPreview(MailMessage mail, string mailSenderName)
    {
        InitializeComponent();

        this.DataContext = new MailPreviewViewModel(mail, mailSenderName);
    }
}
