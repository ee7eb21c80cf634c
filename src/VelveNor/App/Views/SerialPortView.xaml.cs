/*
 * Code-behind for the serial port page; only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class SerialPortView : UserControl
{
    public SerialPortView()
    {
        InitializeComponent();
    }
}
