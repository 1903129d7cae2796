// Stand-in for Microsoft.Maps.MapControl.WPF.Map (Bing Maps WPF control, not served by NuGet): a plain control
// that holds the centre and zoom level the views bind, without drawing map tiles.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF;

public class Map : Control
{
    public static readonly DependencyProperty CenterProperty = DependencyProperty.Register(nameof(Center), typeof(Location), typeof(Map),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public static readonly DependencyProperty ZoomLevelProperty = DependencyProperty.Register(nameof(ZoomLevel), typeof(double), typeof(Map),
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    public Location Center
    {
        get { return (Location)GetValue(CenterProperty); }
        set { SetValue(CenterProperty, value); }
    }

    public double ZoomLevel
    {
        get { return (double)GetValue(ZoomLevelProperty); }
        set { SetValue(ZoomLevelProperty, value); }
    }
}
