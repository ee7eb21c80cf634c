/*
 * Code-behind for the settings page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class SettingsView : UserControl
{
    public SettingsView()
    {
        InitializeComponent();
    }
}
