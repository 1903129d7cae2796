/*
 * Covers what the client does at start with no server: saving and reloading settings and version
 * files, reading the command line, refusing a licence absent from the embedded list, detecting a
 * source folder in the old layout, building import file names and opening a floating view. Each
 * test gets its own temporary folder, removed by Dispose. The licence test writes under
 * MasterViewModel.RootPath instead and deletes that file itself.
 */
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models.DataStructures;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels;
using BradaRa.Client.ViewModels.Core;
using BradaRa.Common.Licencing;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;
using Xunit;

namespace BradaRa.Tests;

public class StartTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void SettingsAndVersionsAreSavedAndLoadedBack()
    {
        string settingsFile = Path.Combine(_dir, "Datas", "AppSettings.dat");
        // The Datas folder does not exist yet, so Save has to create it before writing.
        new AppSettings { PathAstro = @"D:\Astro", PositionLatitude = 45.27, WorkTool = WorkAppList.Siril, PageNight = 40 }.Save(settingsFile);
        AppSettings settings = AppSettings.Load(settingsFile);
        Assert.Equal(@"D:\Astro", settings.PathAstro);
        Assert.Equal(45.27, settings.PositionLatitude);
        // A member that was never set keeps its default through the round trip, so
        // PositionLongitude stays null.
        Assert.Null(settings.PositionLongitude);
        Assert.Equal(WorkAppList.Siril, settings.WorkTool);
        Assert.Equal(40, settings.PageNight);

        string versionsFile = Path.Combine(_dir, "Datas", "Versions.dat");
        new AppVersions { Database = "12", MediaNGC = "3" }.Save(versionsFile);
        AppVersions versions = AppVersions.Load(versionsFile);
        Assert.Equal("12", versions.Database);
        Assert.Equal("3", versions.MediaNGC);
        // MediaIC was not set and reads back as "0".
        Assert.Equal("0", versions.MediaIC);

        // A file of an earlier version lacking members: their defaults
        File.WriteAllText(settingsFile, "{\"PathAstro\":\"D:\\\\Astro\"}");
        settings = AppSettings.Load(settingsFile);
        Assert.Equal(@"D:\Astro", settings.PathAstro);
        // Members absent from the file keep their defaults: PageNight and PageGallery are 20,
        // WeatherCloudPrediction is 30.
        Assert.Equal(20, settings.PageNight);
        Assert.Equal(20, settings.PageGallery);
        Assert.Equal(30, settings.WeatherCloudPrediction);

        // Each weather option of the home page reads its own member
        AppSettingsDataModel model = new AppSettingsDataModel(new AppSettings { WeatherOnHome = true });
        // Only WeatherOnHome was set, so WeatherNightOnHome must stay false.
        Assert.True(model.WeatherOnHome);
        Assert.False(model.WeatherNightOnHome);

        // First start: no file yet, the defaults
        Assert.Null(AppSettings.Load(Path.Combine(_dir, "none.dat")).PathAstro);
        // Load on a missing file returns an object instead of throwing.
        Assert.Equal("0", AppVersions.Load(Path.Combine(_dir, "none.dat")).Database);
    }

    [Fact]
    public void CommandLineNoInternet()
    {
        // Surrounding spaces are ignored. -internet is not the option, and an empty argument list
        // leaves NoInternet false.
        Assert.True(new ParametersDataModel([" -NoInternet "]).NoInternet);
        Assert.False(new ParametersDataModel(["-internet"]).NoInternet);
        Assert.False(new ParametersDataModel([]).NoInternet);
    }

    [Fact]
    public void LicenceNotInTheEmbeddedListIsRefused()
    {
        // The path comes from the static RootPath, not the test folder, so this test removes the
        // file itself in finally.
        string local = Path.Combine(MasterViewModel.RootPath, "Datas", "Licence.bal");
        LicenceManagerDataModel manager = new LicenceManagerDataModel();
        // The embedded list holds no licences, so no email and key pair can match.
        Assert.Empty(manager.GetGlobalLicence().Licences);

        // A refused pair writes no local licence file.
        Assert.False(manager.SetLicence("astro@example.org", "0000-1111"));
        Assert.False(manager.HaveLicence);
        Assert.False(File.Exists(local));

        // A local licence file is checked again against the embedded list at each start
        LicenceFile file = new LicenceFile();
        file.Licences.Add(new LicenceUser { Email = "astro@example.org", Licence = "0000-1111" });
        file.Save(local);
        try
        {
            // A new manager reads the local file when it is constructed and still refuses it,
            // because the pair is not in the embedded list.
            Assert.False(new LicenceManagerDataModel().HaveLicence);
        }
        finally
        {
            File.Delete(local);
        }
    }

    [Fact]
    public void SourceToConvertOnlyWithTheLegacyLayout()
    {
        // The old layout is a .datas folder holding settings.dat, here containing only an empty
        // JSON object.
        string legacy = Path.Combine(_dir, "Legacy");
        Directory.CreateDirectory(Path.Combine(legacy, ".datas"));
        File.WriteAllText(Path.Combine(legacy, ".datas", "settings.dat"), "{}");
        using (SourceEngine engine = new SourceEngine(legacy))
        {
            Assert.True(engine.IsToConvert);
        }

        string current = Path.Combine(_dir, "Current");
        Directory.CreateDirectory(current);
        using (SourceEngine engine = new SourceEngine(current))
        {
            Assert.False(engine.IsToConvert);
        }
        // A folder without that layout opens as a current source, and that creates Datas.db in it.
        Assert.True(File.Exists(Path.Combine(current, "Datas.db")));
    }

    [Fact]
    public void FileNamesFollowTheImportTree()
    {
        using SourceEngine engine = new SourceEngine(_dir);
        // Calibration files go under the category, the year, the date as yyyy-MM-dd, the night ID
        // and then the file name. 12 August 2024 in night 7 gives Bias/2024/2024-08-12/7.
        SourceNightDataModel night = new SourceNightDataModel(new DataNight { ID = 7, Date = new DateTime(2024, 8, 12) });

        Assert.Equal(Path.Combine(_dir, "Bias", "2024", "2024-08-12", "7", "Bias_1.fit"), engine.GetFilename(FileCategories.Bias, "Bias_1.fit", night));
        Assert.Equal(Path.Combine(_dir, "Flat", "2024", "2024-08-12", "7", "Flat_1.fit"), engine.GetFilename(FileCategories.Flat, "Flat_1.fit", night));
        // Global calibrations skip the date and go under Global, then the category, then the
        // number passed in.
        Assert.Equal(Path.Combine(_dir, "Global", "Bias", "3", "b.fit"), engine.GetFilename(FileCategories.GlobalBias, "b.fit", 3));
        Assert.Equal(Path.Combine(_dir, "Global", "Dark", "3", "d.fit"), engine.GetFilename(FileCategories.GlobalDark, "d.fit", 3));

        // Lights and mosaics under the catalogue directory of the target (the referential copy of the source)
        engine.Commands.ReferentialCatalogAdd(new DataRefCatalog { ID = 1, Name = "Messier", Directory = "Messier", Order = 1 });
        engine.Commands.ReferentialTargetAddBatch([new DataRefTarget { ID = "M 31", Name = "Andromeda", CatalogID = 1 }]);
        SourceTargetDataModel target = new SourceTargetDataModel(new DataTarget { ID = 4, Name = "M 31", Night = new DataNight { ID = 7, Date = new DateTime(2024, 8, 12) } });
        string targetDirectory = Path.Combine(_dir, engine.Commands.GetSystemDirectory("M 31", TargetDirectories.Light));
        // The directory ends with the target name exactly as added, space included.
        Assert.EndsWith("M 31", targetDirectory);
        // Lights go under the target directory, then year, date and night ID. A mosaic adds one
        // more folder made from its two extra arguments joined by a hyphen, so 2 and 3 give 2-3.
        Assert.Equal(Path.Combine(targetDirectory, "2024", "2024-08-12", "7", "Light_1.fit"), engine.GetFilename(FileCategories.Light, "Light_1.fit", target));
        Assert.Equal(Path.Combine(targetDirectory, "2024", "2024-08-12", "7", "2-3", "Light_2.fit"), engine.GetFilename(FileCategories.Mosaic, "Light_2.fit", target, 2, 3));
    }

    [Fact]
    public void FloatingOpenedGetsTheNavigationEnter()
    {
        Master master = new Master();
        // Opening a floating view adds it to Floatings and calls OnNavigationEnter exactly once.
        Floating floating = master.FloatingOpen<Floating>(null);
        Assert.Same(floating, Assert.Single(master.Floatings));
        Assert.Equal(1, floating.Entered);
    }

    /// <summary>
    /// Minimal subclasses let the test create a master and count the OnNavigationEnter calls.
    /// </summary>
    private sealed class Master : MasterViewModel { }

    private sealed class Floating : FloatingViewModel
    {
        public int Entered { get; private set; }

        public override void OnNavigationEnter() => Entered++;
    }
}
