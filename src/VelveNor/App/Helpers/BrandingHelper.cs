using System.Windows;
using System.Windows.Media.Imaging;

namespace VelveNor.App.Helpers;

public static class BrandingHelper
{
    // AppIcon.png is a blank placeholder shipped until the product icon is supplied.
    public static void ApplyWindowIcon(Window window) =>
        window.Icon = new BitmapImage(new Uri("pack://application:,,,/VelveNor/Assets/AppIcon.png"));
}
