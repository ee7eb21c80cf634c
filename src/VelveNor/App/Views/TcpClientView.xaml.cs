/*
 * Code-behind for the TCP client page; only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class TcpClientView : UserControl
{
    public TcpClientView()
    {
        InitializeComponent();
    }
}
