/*
 * Code-behind for the TCP server page; only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class TcpServerView : UserControl
{
    public TcpServerView()
    {
        InitializeComponent();
    }
}
