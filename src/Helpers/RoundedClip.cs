/*
 * Provides an attached Radius property that clips a WPF element to a rounded rectangle the size of
 * the element. Setting Radius subscribes to SizeChanged, so the clip is rebuilt on every resize.
 */
using System.Windows;
using System.Windows.Media;

namespace Zalsarix.Launcher.Helpers;

/// <summary>Attached property que recorta o elemento com cantos arredondados.</summary>
public static class RoundedClip
{
    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.RegisterAttached("Radius", typeof(double), typeof(RoundedClip),
            new PropertyMetadata(0.0, OnRadiusChanged));

    public static double GetRadius(DependencyObject d) => (double)d.GetValue(RadiusProperty);

    public static void SetRadius(DependencyObject d, double value) => d.SetValue(RadiusProperty, value);

    private static void OnRadiusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;
        // Removing the handler first stops repeated Radius changes from stacking duplicate
        // subscriptions.
        fe.SizeChanged -= OnSizeChanged;
        fe.SizeChanged += OnSizeChanged;
        Apply(fe);
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        => Apply((FrameworkElement)sender);

    private static void Apply(FrameworkElement fe)
    {
        // Before layout gives the element a size, the clip is cleared rather than set to a
        // zero-area shape that would hide the content.
        if (fe.ActualWidth <= 0 || fe.ActualHeight <= 0)
        {
            fe.Clip = null;
            return;
        }
        var r = GetRadius(fe);
        fe.Clip = new RectangleGeometry(new Rect(0, 0, fe.ActualWidth, fe.ActualHeight), r, r);
    }
}
