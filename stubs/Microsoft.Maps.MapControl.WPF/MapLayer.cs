// Stand-in for Microsoft.Maps.MapControl.WPF.MapLayer (Bing Maps WPF control, not served by NuGet): the panel of a Map
// and of a MapItemsControl. It centres each pin (a Pushpin, or an item container holding one) on the pixel of its
// Location on the map it sits in; a pin without location is not shown; other children cover the whole map.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Maps.MapControl.WPF;

public class MapLayer : Panel
{
    protected override Size MeasureOverride(Size availableSize)
    {
        foreach (UIElement child in InternalChildren) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return new Size();
    }

    // La couche couvre la carte : finalSize est la taille de la carte.
    protected override Size ArrangeOverride(Size finalSize)
    {
        Map map = Ancestor<Map>(this);
        foreach (UIElement child in InternalChildren)
        {
            Pushpin pin = child as Pushpin ?? (VisualTreeHelper.GetChildrenCount(child) > 0 ? VisualTreeHelper.GetChild(child, 0) as Pushpin : null);
            if (pin == null) child.Arrange(new Rect(finalSize));
            else if (pin.Location == null || map?.Center == null) child.Arrange(new Rect());
            else
            {
                Point point = map.LocationToViewportPoint(pin.Location, finalSize);
                Size size = child.DesiredSize;
                child.Arrange(new Rect(new Point(point.X - size.Width / 2, point.Y - size.Height / 2), size));
            }
        }
        return finalSize;
    }

    internal static T Ancestor<T>(DependencyObject element) where T : class
    {
        for (DependencyObject parent = VisualTreeHelper.GetParent(element); parent != null; parent = VisualTreeHelper.GetParent(parent))
            if (parent is T found) return found;
        return null;
    }
}
