/*
 * Code-behind for the tools page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class ToolsView : UserControl
{
    public ToolsView()
    {
        InitializeComponent();
    }
}
