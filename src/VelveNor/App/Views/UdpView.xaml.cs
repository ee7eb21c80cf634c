/*
 * Code-behind for the UDP page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class UdpView : UserControl
{
    public UdpView()
    {
        InitializeComponent();
    }
}
