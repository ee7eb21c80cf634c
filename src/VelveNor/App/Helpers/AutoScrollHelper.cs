/*
 * Implements a bool attached property: turning it on hooks the TextBox's TextChanged event and
 * scrolls at once, and turning it off unhooks it.
 */
using System.Windows;
using System.Windows.Controls;

namespace VelveNor.App.Helpers;

// Attached to a TextBox, keeps it scrolled to the end as text arrives while IsEnabled is true.
public static class AutoScrollHelper
{
    public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
        "IsEnabled", typeof(bool), typeof(AutoScrollHelper), new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject element) => (bool)element.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject element, bool value) => element.SetValue(IsEnabledProperty, value);

    private static void OnIsEnabledChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
    {
        if (element is not TextBox box) return;
        // Unhooking first means setting true twice never adds a second handler; removing a handler
        // that is not attached does nothing.
        box.TextChanged -= ScrollToEnd;
        if (!(bool)e.NewValue) return;
        box.TextChanged += ScrollToEnd;
        box.ScrollToEnd();
    }

    /// <summary>
    /// The handler is static and shared by every box, so it finds its box through sender.
    /// </summary>
    private static void ScrollToEnd(object sender, TextChangedEventArgs e) => ((TextBox)sender).ScrollToEnd();
}
