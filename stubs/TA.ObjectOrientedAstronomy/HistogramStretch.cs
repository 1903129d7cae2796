// Stand-in for TA.ObjectOrientedAstronomy's HistogramStretch and HistogramShape (not served by NuGet): the black and
// white points between which BitmapConverter stretches the pixel values, and the shape of that stretch.
namespace TA.ObjectOrientedAstronomy.FlexibleImageTransportSystem;

public enum HistogramShape
{
    Linear
}

public class HistogramStretch
{
    public HistogramShape StretchMethod { get; set; }

    public double BlackPoint { get; set; }

    public double WhitePoint { get; set; }
}
