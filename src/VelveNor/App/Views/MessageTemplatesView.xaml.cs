/*
 * Code-behind for the message templates page; only loads its XAML.
 */
using System.Windows.Controls;

namespace VelveNor.App.Views;

public partial class MessageTemplatesView : UserControl
{
    public MessageTemplatesView()
    {
        InitializeComponent();
    }
}
