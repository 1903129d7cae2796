// Stand-in for Microsoft.Maps.MapControl.WPF.MapItemsControl (Bing Maps WPF control, not served by NuGet): an
// ItemsControl whose items (an ItemTemplate of Pushpins) are placed on the map by a MapLayer.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Maps.MapControl.WPF;

public class MapItemsControl : ItemsControl
{
    static MapItemsControl()
    {
        ItemsPanelTemplate panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(MapLayer)));
        panel.Seal();
        ItemsPanelProperty.OverrideMetadata(typeof(MapItemsControl), new FrameworkPropertyMetadata(panel));
    }
}
