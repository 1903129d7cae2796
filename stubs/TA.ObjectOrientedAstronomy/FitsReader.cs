// Stand-in for TA.ObjectOrientedAstronomy's FitsReader (not served by NuGet): reads the primary header and data unit of
// a FITS file (FITS standard 4.0): 80-character header cards in 2880-byte blocks up to END, then the big-endian image
// of NAXIS1 x NAXIS2 values of BITPIX 8, 16, 32, -32 or -64, scaled by BZERO and BSCALE.
using System.Buffers.Binary;
using System.Globalization;
using System.Text;

namespace TA.ObjectOrientedAstronomy.FlexibleImageTransportSystem;

public class FitsReader
{
    private const int BlockSize = 2880;

    private const int CardSize = 80;

    private readonly Stream _stream;

    public FitsReader(Stream stream)
    {
        _stream = stream;
    }

    public async Task<FitsHeaderDataUnit> ReadPrimaryHeaderDataUnit()
    {
        // En-tête : blocs de 36 cartes jusqu'à la carte END
        var header = new Dictionary<string, string>();
        var block = new byte[BlockSize];
        var end = false;
        while (!end)
        {
            await _stream.ReadExactlyAsync(block).ConfigureAwait(false);
            for (int offset = 0; offset < BlockSize && !end; offset += CardSize)
            {
                var card = Encoding.ASCII.GetString(block, offset, CardSize);
                var keyword = card.Substring(0, 8).TrimEnd();
                end = keyword == "END";
                if (card.Substring(8, 2) == "= ")
                {
                    var value = card.Substring(10).Trim();
                    var comment = value.IndexOf('/');
                    if (!value.StartsWith('\'') && comment >= 0)
                        value = value.Substring(0, comment).Trim();
                    header[keyword] = value;
                }
            }
        }
        if (!header.TryGetValue("SIMPLE", out var simple) || simple != "T")
            throw new InvalidDataException("Not a FITS file: SIMPLE = T missing");

        // Données : NAXIS1 x NAXIS2 valeurs big-endian juste après l'en-tête
        var bitpix = int.Parse(header["BITPIX"], CultureInfo.InvariantCulture);
        var width = int.Parse(header["NAXIS1"], CultureInfo.InvariantCulture);
        var height = int.Parse(header["NAXIS2"], CultureInfo.InvariantCulture);
        var data = new byte[width * height * Math.Abs(bitpix) / 8];
        await _stream.ReadExactlyAsync(data).ConfigureAwait(false);

        var bzero = header.TryGetValue("BZERO", out var z) ? ParseReal(z) : 0;
        var bscale = header.TryGetValue("BSCALE", out var s) ? ParseReal(s) : 1;
        return new FitsHeaderDataUnit(width, height, ToPhysical(data, bitpix, width * height, bzero, bscale));
    }

    private static double ParseReal(string value)
    {
        return double.Parse(value.Replace('D', 'E'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    private static double[] ToPhysical(byte[] data, int bitpix, int count, double bzero, double bscale)
    {
        var pixels = new double[count];
        var size = Math.Abs(bitpix) / 8;
        for (int i = 0; i < count; i++)
        {
            var raw = data.AsSpan(i * size, size);
            double value = bitpix switch
            {
                8 => raw[0],
                16 => BinaryPrimitives.ReadInt16BigEndian(raw),
                32 => BinaryPrimitives.ReadInt32BigEndian(raw),
                -32 => BinaryPrimitives.ReadSingleBigEndian(raw),
                -64 => BinaryPrimitives.ReadDoubleBigEndian(raw),
                _ => throw new NotSupportedException($"BITPIX {bitpix} is not a FITS value type")
            };
            pixels[i] = bzero + bscale * value;
        }
        return pixels;
    }
}
