/*
 * WPF user control code-behind; its constructor only builds the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace Lannetra.Components.Mail.UI.View
{
    public partial class BaseAccountView : UserControl
    {
        public BaseAccountView()
        {
            InitializeComponent();
        }
    }
}
