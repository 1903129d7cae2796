// Stand-in for Microsoft.Maps.MapControl.WPF.Pushpin (Bing Maps WPF control, not served by NuGet): a pin drawn as a
// dot, which the map's MapLayer centres on the pixel of its Location.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF;

public class Pushpin : ContentControl
{
    public static readonly DependencyProperty LocationProperty = DependencyProperty.Register(nameof(Location), typeof(Location), typeof(Pushpin),
        new FrameworkPropertyMetadata(null, OnLocationChanged));

    public Pushpin()
    {
        Width = 16;
        Height = 16;
    }

    public Location Location
    {
        get { return (Location)GetValue(LocationProperty); }
        set { SetValue(LocationProperty, value); }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.DrawEllipse(Brushes.OrangeRed, new Pen(Brushes.White, 2), new Point(RenderSize.Width / 2, RenderSize.Height / 2), RenderSize.Width / 2, RenderSize.Height / 2);
    }

    // Location changée : la couche qui place la punaise la replace.
    private static void OnLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        MapLayer.Ancestor<MapLayer>(d)?.InvalidateArrange();
    }
}
