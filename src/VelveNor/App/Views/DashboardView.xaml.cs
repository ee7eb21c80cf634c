/*
 * Code-behind for the dashboard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent();
    }
}
