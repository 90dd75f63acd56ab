using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Lannetra.Components.Mail.Shared.Implementations;
using Lannetra.Components.Mail.Shared.Interface;
using System.Windows;

namespace Lannetra.Components.Mail.UI.ViewModel
{
    /// <summary>
    /// ViewModel of the MailPreview: shows sender, recipients, subject and text of the mail.
    /// The changes only go into the mail on sending;
    /// Cancel (IsCancel) closes the preview with DialogResult false.
    /// </summary>
    public partial class MailPreviewViewModel : ObservableObject
    {
        public MailMessage Mail { get; }

        /// <summary>
        /// E.g. "Diese Mail wird mit SMTP gesendet" (this mail is sent with SMTP).
        /// </summary>
        public string Tooltip { get; }

        public string From => Mail.From?.ToString();
        public bool FromVisible => Mail.From != null;

        [ObservableProperty] private IMailAddress[] _to;
        [ObservableProperty] private IMailAddress[] _cc;
        [ObservableProperty] private string _subject;
        [ObservableProperty] private string _message;

        public MailPreviewViewModel(MailMessage mail, string mailSenderName)
        {
            Mail = mail;
            Tooltip = $"Diese Mail wird mit {mailSenderName} gesendet";
            To = mail.To;
            Cc = mail.Cc;
            Subject = mail.Subject;
            Message = mail.Message;
        }

        /// <summary>
        /// Applies the changes to the mail and closes the preview with DialogResult true (parameter: the window).
        /// </summary>
        [RelayCommand]
        private void Send(object window)
        {
            Mail.To = To;
            Mail.Cc = Cc;
            Mail.Subject = Subject;
            // Only the plain text is shown and edited; a changed text replaces the HTML text.
            if (Message != Mail.Message)
            {
                Mail.Message = Message;
                Mail.HtmlMessage = null;
            }
            if (window != null)
                CloseWindow(window, true);
        }

        /// <summary>
        /// The MailPreview passes itself as CommandParameter.
        /// </summary>
        private static void CloseWindow(object window, bool dialogResult)
        {
            var w = (Window)window;
            w.DialogResult = dialogResult;
            w.Close();
        }
    }
}
