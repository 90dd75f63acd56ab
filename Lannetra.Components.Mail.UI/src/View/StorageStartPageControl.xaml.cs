/*
 * WPF user control code-behind whose constructor just loads the XAML-defined layout.
 */
using System.Windows.Controls;


namespace Lannetra.Components.Mail.UI.View;

public partial class StorageStartPageControl : UserControl
{
    public StorageStartPageControl()
    {
        InitializeComponent();
    }
}
