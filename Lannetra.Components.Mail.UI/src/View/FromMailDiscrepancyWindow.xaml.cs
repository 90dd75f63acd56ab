/*
 * Shows a yes/no dialog that puts the chosen From address next to the login address, bound through
 * a small view model set as DataContext. Each button sets DialogResult before closing, so
 * ShowDialog returns true for Yes and false for No.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Lannetra.Components.Mail.UI.View;

/// <summary>
/// Interaction logic for FromMailDiscrepancyWindow.xaml
/// </summary>
public partial class FromMailDiscrepancyWindow : Window
{
    public FromMailDiscrepancyWindow(string fromMailAddress, string loginMailAddress)
    {
        InitializeComponent();
       
       this.DataContext = new FromMailDiscrepancyViewModel(fromMailAddress, loginMailAddress);
    }

    private void ButtonYes_OnClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = true;
        this.Close();
    }

    private void ButtonNo_OnClick(object sender, RoutedEventArgs e)
    {
        this.DialogResult = false;
        this.Close();
    }
}

/// <summary>
/// The values are set once in the constructor and no change notification is raised, so later
/// assignments won't reach bound controls.
/// </summary>
public class FromMailDiscrepancyViewModel
{
    public string MailFromAddress { get; set; }
    public string LoginMailAddress { get; set; }

    public FromMailDiscrepancyViewModel(string fromMailAddress, string loginMailAddress)
    {
        MailFromAddress = fromMailAddress;
        LoginMailAddress = loginMailAddress;
    }
}
