// Stand-in for Microsoft.Maps.MapControl.WPF.Map (Bing Maps WPF control, not served by NuGet): a plain control
// that holds the centre and zoom level the views bind, without drawing map tiles.
// Its children (Pushpin, MapItemsControl) are laid out by a MapLayer at the pixel of their Location: plain Web Mercator
// projection of 256-pixel tiles.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF;

[ContentProperty(nameof(Children))]
public class Map : Control
{
    // Latitude limite de la projection de Mercator (carte carrée).
    private const double MaxLatitude = 85.05112878;

    private readonly MapLayer _layer = new MapLayer();

    public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(nameof(Center), typeof(Location), typeof(Map),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewChanged));

    public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(Map),
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnViewChanged));

    public Map()
    {
        ClipToBounds = true;
        AddVisualChild(_layer);
    }

    public Location Center
    {
        get { return (Location)GetValue(CenterProperty); }
        set { SetValue(CenterProperty, value); }
    }

    public UIElementCollection Children => _layer.Children;

    public double ZoomLevel
    {
        get { return (double)GetValue(ZoomLevelProperty); }
        set { SetValue(ZoomLevelProperty, value); }
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _layer;

    // Location sous un point de la carte (pixels depuis son coin haut gauche).
    public Location ViewportPointToLocation(Point viewportPoint)
    {
        double size = 256 * Math.Pow(2, ZoomLevel);
        Point center = ToWorld(Center, size);
        double x = (center.X + viewportPoint.X - ActualWidth / 2) / size;
        double y = (center.Y + viewportPoint.Y - ActualHeight / 2) / size;
        return new Location(Math.Atan(Math.Sinh(Math.PI * (1 - 2 * y))) * 180 / Math.PI, x * 360 - 180);
    }

    // Inverse de ViewportPointToLocation, pour une carte de la taille donnée.
    internal Point LocationToViewportPoint(Location location, Size viewport)
    {
        double size = 256 * Math.Pow(2, ZoomLevel);
        Point point = ToWorld(location, size);
        Point center = ToWorld(Center, size);
        return new Point(point.X - center.X + viewport.Width / 2, point.Y - center.Y + viewport.Height / 2);
    }

    // Fond transparent : toute la carte reçoit la souris (double-clic).
    protected override void OnRender(DrawingContext drawingContext)
    {
        drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
    }

    // Pixel d'une location sur le monde entier (size x size pixels).
    private static Point ToWorld(Location location, double size)
    {
        double sin = Math.Sin(Math.Clamp(location.Latitude, -MaxLatitude, MaxLatitude) * Math.PI / 180);
        return new Point((location.Longitude + 180) / 360 * size, (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * size);
    }

    // Centre ou zoom changé : les punaises de toutes les couches sont replacées.
    private static void OnViewChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => InvalidateLayers((Visual)d);

    private static void InvalidateLayers(Visual parent)
    {
        for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            Visual child = (Visual)VisualTreeHelper.GetChild(parent, i);
            if (child is MapLayer layer) layer.InvalidateArrange();
            InvalidateLayers(child);
        }
    }
}
