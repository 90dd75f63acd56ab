/*
 * Modal yes/no prompt: each button stores its answer in DialogResult and closes the window, and
 * the hyperlink opens a fixed support page in the default handler for web addresses.
 */
namespace Lannetra.Components.MailOld.UserInterface
{
    using System.Diagnostics;
    using System.Windows;

    /// <summary>
    /// Interaktionslogik für FallbackToGraphCommunicationWindow.xaml
    /// </summary>
    public partial class FallbackToGraphCommunicationWindow : Window
    {
        public FallbackToGraphCommunicationWindow()
        {
            this.InitializeComponent();
        }

        private void ButtonYes_OnClick(object sender, RoutedEventArgs e)
        {
            // DialogResult can only be set while the window is shown through ShowDialog; otherwise
            // WPF throws InvalidOperationException.
            this.DialogResult = true;

            this.Close();
        }

        private void ButtonNo_OnClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;

            this.Close();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Process.Start("https://www.support.example/faq/faq-beitrag/000034853/");
        }
    }
}
