/*
 * AstroFile is checked against ASIAir and Seestar file names. Each Parse builds one for a path in
 * a fresh temporary directory and awaits Initialize. The tests then read back the type, target,
 * exposure, binning, filter, gain, date, temperature and stack count. The last test instead writes
 * empty files and checks which extensions GetAstroFiles and GetMediaType accept. The directory
 * belongs to the test instance and is deleted with its contents in Dispose.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using Xunit;

namespace BradaRa.Tests;

public class AstroFileTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private async Task<AstroFile> Parse(string name, AstroFileModes mode = AstroFileModes.Auto)
    {
        // The path is never written, so the asserted values have to come from the name. The third
        // argument lists the filter codes, and each filter the names carry (L, Ha, IRCUT) is among
        // them.
        var file = new AstroFile(Path.Combine(_dir, name), mode, new[] { "L", "Ha", "IRCUT" });
        await file.Initialize();
        return file;
    }

    [Fact]
    public async Task ASIAirLightNameGivesTypeTargetExposureBinningGainDateAndTemperature()
    {
        var file = await Parse("Light_M31_300.0s_Bin2_Ha_gain120_20231012-223015_-10.0C_0001.fit");

        Assert.True(file.IsValid);
        Assert.Equal(SourceTypes.Light, file.SourceType);
        Assert.Equal("M31", file.Target);
        // Pose holds milliseconds: the 300.0s field gives 300 × 1000 = 300000.
        Assert.Equal(300000, file.Pose);
        Assert.Equal("Bin2", file.Binning);
        Assert.Equal("Ha", file.Filter);
        Assert.Equal(120, file.Gain);
        Assert.Equal(new DateTime(2023, 10, 12, 22, 30, 15), file.Date);
        // The -10.0C field gives a temperature of -10.
        Assert.Equal(-10, file.Temperature);
        Assert.False(file.IsStacked);
    }

    [Fact]
    public async Task SeestarSubAndStackedNamesGiveTargetExposureFilterDateAndStack()
    {
        var sub = await Parse("Light_M 42_10.0s_IRCUT_20240115-201530.fit");
        // The stacked name starts with Stacked and the stack count, 120, and is parsed with the
        // SeestarImage mode given explicitly. The sub-frame beside it carries no count, so its
        // Stack stays null.
        var stacked = await Parse("Stacked_120_M 42_10.0s_IRCUT_20240115-203000.fit", AstroFileModes.SeestarImage);

        Assert.Equal(SourceTypes.Light, sub.SourceType);
        Assert.Equal("M 42", sub.Target);
        Assert.Equal(10000, sub.Pose);
        Assert.Equal("IRCUT", sub.Filter);
        Assert.Equal(new DateTime(2024, 1, 15, 20, 15, 30), sub.Date);
        Assert.Null(sub.Stack);

        Assert.Equal(SourceTypes.Light, stacked.SourceType);
        Assert.True(stacked.IsStacked);
        Assert.Equal(120, stacked.Stack);
        Assert.Equal("M 42", stacked.Target);
        Assert.Equal(new DateTime(2024, 1, 15, 20, 30, 0), stacked.Date);
    }

    /// <summary>
    /// Seconds are multiplied by 1000 (2.5s gives 2500, 0.5s gives 500) and microseconds divided by
    /// 1000 (2000us gives 2), in each of the Auto, ASIAirPlan and SeestarImage modes; the
    /// ASIAirPlan names carry an extra 1-2 field after the target.
    /// </summary>
    [Theory]
    [InlineData("Light_M31_2.5s_Bin1_L_gain120_20231012-223015_-10.0C_0001.fit", AstroFileModes.Auto, 2500)]
    [InlineData("Light_Moon_2000us_Bin1_L_gain120_20231012-223015_-10.0C_0001.fit", AstroFileModes.Auto, 2)]
    [InlineData("Light_M33_1-2_0.5s_Bin1_L_gain100_20231012-230000_-10.0C_0001.fit", AstroFileModes.ASIAirPlan, 500)]
    [InlineData("Light_M33_1-2_2000us_Bin1_L_gain100_20231012-230000_-10.0C_0001.fit", AstroFileModes.ASIAirPlan, 2)]
    [InlineData("Light_M 42_0.5s_IRCUT_20240115-201530.fit", AstroFileModes.Auto, 500)]
    [InlineData("Light_M 42_2000us_IRCUT_20240115-201530.fit", AstroFileModes.SeestarImage, 2)]
    public async Task ExposureInSecondsOrMicrosecondsIsStoredInMilliseconds(string name, AstroFileModes mode, long milliseconds)
    {
        Assert.Equal(milliseconds, (await Parse(name, mode)).Pose);
    }

    [Fact]
    public async Task ShortLightNameIsTakenAsLightWithoutExposure()
    {
        // A Light name with only a target, or with mosaic before it, is still a light, but with no
        // exposure field its Pose stays null.
        var file = await Parse("Light_M31.fit");

        Assert.Equal(SourceTypes.Light, file.SourceType);
        Assert.Null(file.Pose);
        Assert.Null((await Parse("Light_mosaic_M31.fit")).Pose);
    }

    [Fact]
    public async Task UnknownNameIsRejected()
    {
        // A name that follows neither pattern leaves the file invalid, with no type and no date.
        var file = await Parse("IMG_0001.fit");

        Assert.False(file.IsValid);
        Assert.Equal(SourceTypes.Unknow, file.SourceType);
        Assert.Null(file.Date);
    }

    [Fact]
    public void ImportTakesFitsVideosAndPixinsightFilesOnly()
    {
        // The files are left empty, since only their names matter to GetAstroFiles and
        // GetMediaType here.
        foreach (string name in new[] { "a.fit", "b.fits", "c.xisf", "d.mp4", "e.avi", "f.jpg", "g.txt" })
            File.WriteAllText(Path.Combine(_dir, name), "");

        // The names are sorted so the assert does not depend on the order in which the file system
        // lists them.
        var taken = _dir.GetAstroFiles().Select(Path.GetFileName).Order();

        Assert.Equal(new[] { "a.fit", "b.fits", "c.xisf", "d.mp4", "e.avi" }, taken);
        // A directory that does not exist gives an empty sequence rather than an exception.
        Assert.Empty(Path.Combine(_dir, "missing").GetAstroFiles());
        Assert.Equal(MediaType.FIT, "b.fits".GetMediaType());
        Assert.Equal(MediaType.Pixinsight, "c.xisf".GetMediaType());
        Assert.Equal(MediaType.Video, "e.avi".GetMediaType());
        // An upper-case .PNG extension still gives Image.
        Assert.Equal(MediaType.Image, "Result.PNG".GetMediaType());
        Assert.Equal(MediaType.Unknow, "g.txt".GetMediaType());
    }
}
