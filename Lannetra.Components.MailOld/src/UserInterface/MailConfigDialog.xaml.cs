/*
 * Code-behind for a dialog whose only own logic removes the minimize and maximize boxes.
 */
using System;
using System.Windows;
using Lannetra.Components.MailOld.Helper;

namespace Lannetra.Components.MailOld.UserInterface
{
    /// <summary>
    ///     Interaction logic for MailConfigDialog.xaml
    /// </summary>
    public partial class MailConfigDialog
    {
        public MailConfigDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// SourceInitialized fires once the native window handle exists, before the window is first
        /// shown.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            WpfHelpers.HideMinimizeAndMaximizeBoxes(this);
        }
    }
}
