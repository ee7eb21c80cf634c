/*
 * Code-behind for the About page that opens clicked links through the system shell.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace VelveNor.App.Views;

public partial class AboutView : UserControl
{
    public AboutView()
    {
        InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        // UseShellExecute lets the shell open the URL with its default handler.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }
}
