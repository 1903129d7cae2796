// Stand-in for Microsoft.Maps.MapControl.WPF.Location (Bing Maps WPF control, not served by NuGet):
// a geographic position in degrees, as BradaRa builds it for its sites and map centres.
namespace Microsoft.Maps.MapControl.WPF;

public class Location
{
    public double Latitude { get; set; }

    public double Longitude { get; set; }

    public Location(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }
}
