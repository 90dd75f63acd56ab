/*
 * WPF user control code-behind whose constructor just loads the interface its XAML markup defines.
 */
using System.Windows.Controls;

namespace Lannetra.Components.Mail.UI.View
{
    public partial class OAuthMailAccountControl : UserControl
    {
        public OAuthMailAccountControl()
        {
            InitializeComponent();
        }
    }
}
