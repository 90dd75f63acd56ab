/*
 * WPF user control code-behind that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Lannetra.Components.Mail.UI.View;

public partial class StorageSaveControl : UserControl
{
    public StorageSaveControl()
    {
        InitializeComponent();
    }
}
