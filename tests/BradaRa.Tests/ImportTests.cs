/*
 * Tests the import screen's models over device folders built as empty files in a temporary
 * directory, and the rows and file paths the import writes for them. The files are read per device
 * type, grouped into one source per night, then split into categories of targets, poses and mosaic
 * panels. The constructor builds a referential database and plugs an engine on it into the
 * `MainViewModel` singleton, since reading files looks up target system names there. The last
 * tests replay the import's writes on a fresh `SourceEngine` and check that the commands and
 * `GetFilename` find the rows again.
 */
using System.Reflection;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Imports;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;
using BradaRa.Stubs;
using Xunit;

namespace BradaRa.Tests;

/// <summary>
/// The import screen's models over device folders, and what the import writes for them.
/// </summary>
[Collection("MainViewModel")]
public class ImportTests : IDisposable
{
    /// <summary>
    /// Filter codes handed to `ReadFiles`; the names below use L, Ha and IRCUT, all in this list.
    /// </summary>
    private static readonly string[] Filters = { "L", "Ha", "IRCUT" };

    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;

    // The referential opened at start, where the reading of the files looks up the system names of the targets
    public ImportTests()
    {
        // A fresh referential per test, in the test's own directory.
        ReferentialDatabaseBuilder.Build(Path.Combine(_dir, "Database.db"));
        typeof(MainViewModel).GetField("_referential", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainViewModel.Instance, new ReferentialEngine(Path.Combine(_dir, "Database.db")));
    }

    public void Dispose()
    {
        // The singleton's referential is disposed first, so the directory's database file can be
        // deleted.
        MainViewModel.Instance.Referential?.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Creates each listed relative path as an empty file under `_dir/root`, making any subfolders,
    /// and returns the device's root. File names alone carry pose, filter, gain, date and
    /// temperature, so content is not needed.
    /// </summary>
    private string Device(string root, params string[] files)
    {
        foreach (string file in files)
        {
            string path = Path.Combine(_dir, root, file);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
        }
        return Path.Combine(_dir, root);
    }

    /// <summary>
    /// Eight files with one non-image log. On the night of 12 October: bias, dark, flat, two M31 Ha
    /// lights at 22:30 and 01:30, and an M33 plan panel, which makes six files. The 23:00 light of
    /// 13 October starts a second night.
    /// </summary>
    private async Task<List<ImportSourceDataModel>> ASIAirNights()
    {
        string asiair = Device("ASIAIR",
            Path.Combine("Autorun", "Bias", "Bias_1.0ms_Bin1_L_gain120_20231012-210000_-10.0C_0001.fit"),
            Path.Combine("Autorun", "Dark", "Dark_300.0s_Bin1_L_gain120_20231012-211000_-10.0C_0001.fit"),
            Path.Combine("Autorun", "Flat", "Flat_20.0ms_Bin1_Ha_gain120_20231012-200000_-10.0C_0001.fit"),
            Path.Combine("Autorun", "Light", "M31", "Light_M31_300.0s_Bin1_Ha_gain120_20231012-223015_-10.0C_0001.fit"),
            Path.Combine("Autorun", "Light", "M31", "Light_M31_300.0s_Bin1_Ha_gain120_20231013-013015_-10.0C_0002.fit"),
            Path.Combine("Autorun", "Light", "M31", "Light_M31_180.0s_Bin1_L_gain120_20231013-230000_-10.0C_0003.fit"),
            Path.Combine("Plan", "Light", "M33_1-2", "Light_M33_60.0s_Bin1_L_gain100_20231012-230000_-10.0C_0001.fit"),
            Path.Combine("Autorun", "Log", "notes.txt"));

        List<ImportFileDataModel> files = await ImportSourceDataModel.ReadFiles(ImportSourceTypes.ASIAir, asiair, Filters);
        // The factory builds the night model for each date found; the list of rejected target
        // names is discarded here.
        return ImportSourceDataModel.ByNight(ImportSourceTypes.ASIAir, files, date => new SourceNightDataModel(date), out _);
    }

    /// <summary>
    /// Finds the single target of the given name within a category of a night source.
    /// </summary>
    private static ImportTargetDataModel Target(ImportSourceDataModel source, FileCategories category, string name)
        => source.GetCategory(category).Items.Cast<ImportTargetDataModel>().Single(p => p.Name == name);

    [Fact]
    public async Task ASIAirFolderGivesOneSourcePerNightWithCalibrationsTargetsPosesAndMosaics()
    {
        List<ImportSourceDataModel> nights = await ASIAirNights();

        // The shot of 01:30 belongs to the night started the day before
        Assert.Equal(new[] { new DateTime(2023, 10, 12), new DateTime(2023, 10, 13) }, nights.Select(p => p.Night.Date));
        ImportSourceDataModel first = nights[0];
        // Six of the seven images fall on the first night, and `notes.txt` is not counted.
        Assert.Equal(6, first.TotalFiles);
        Assert.Single(first.GetCategory(FileCategories.Bias).Files);
        Assert.Equal("Ha", first.GetCategory(FileCategories.Flat).Files.Single().Filter);
        // Poses read as "300.0s" are kept in milliseconds, 300000.
        Assert.Equal(300000, ((ImportPoseDataModel)first.GetCategory(FileCategories.Dark).Items.Single()).Pose);

        ImportPoseDataModel pose = (ImportPoseDataModel)Target(first, FileCategories.Light, "M31").Items.Single();
        Assert.Equal(300000, pose.Pose);
        Assert.Equal(2, pose.Files.Count);
        // Both M31 lights carry the filter, binning, gain and temperature read from their names:
        // Ha, Bin1, gain 120, -10 °C.
        Assert.All(pose.Files, p => Assert.Equal(("Ha", "Bin1", 120L, -10L), (p.Filter, p.Binning, p.Gain.Value, p.Temperature.Value)));

        // A plan folder M33_1-2 is the panel (1, 2) of a mosaic
        ImportMosaicDataModel panel = (ImportMosaicDataModel)Target(first, FileCategories.Mosaic, "M33").Items.Single();
        Assert.Equal((1L, 2L, 60000L), (panel.MosaicX, panel.MosaicY, panel.Poses.Single().Pose.Value));

        // The second night's M31 light, "180.0s", gives a 180000 ms pose.
        Assert.Equal(180000, ((ImportPoseDataModel)Target(nights[1], FileCategories.Light, "M31").Items.Single()).Pose);
        // A file belongs only to the night it was grouped into.
        Assert.True(first.ExistFile(pose.Files[0].Filename));
        Assert.False(nights[1].ExistFile(pose.Files[0].Filename));
    }

    [Fact]
    public async Task SeestarFolderGivesSubsStackedAndResultsWithoutThumbnails()
    {
        string seestar = Device("MyWorks",
            Path.Combine("M 42_sub", "Light_M 42_10.0s_IRCUT_20240115-201530.fit"),
            Path.Combine("M 42_sub", "Light_M 42_10.0s_IRCUT_20240115-201545.fit"),
            Path.Combine("M 42", "Stacked_120_M 42_10.0s_IRCUT_20240115-203000.fit"),
            Path.Combine("M 42", "Stacked_120_M 42_10.0s_IRCUT_20240115-203000.jpg"),
            Path.Combine("M 42", "Stacked_120_M 42_10.0s_IRCUT_20240115-203000_thn.jpg"));

        List<ImportFileDataModel> files = await ImportSourceDataModel.ReadFiles(ImportSourceTypes.Seestar, seestar, Filters);
        ImportSourceDataModel night = ImportSourceDataModel.ByNight(ImportSourceTypes.Seestar, files, date => new SourceNightDataModel(date), out _).Single();

        Assert.Equal(new DateTime(2024, 1, 15), night.Night.Date);
        // Five files were written; the thumbnail is dropped, leaving two subs, one stacked file
        // and one result.
        Assert.Equal(4, night.TotalFiles);
        ImportPoseDataModel subs = (ImportPoseDataModel)Target(night, FileCategories.Light, "M 42").Items.Single();
        Assert.Equal((10000L, 2), (subs.Pose.Value, subs.Files.Count));
        ImportFileDataModel stacked = ((ImportPoseDataModel)Target(night, FileCategories.Stacked, "M 42").Items.Single()).Files.Single();
        // "Stacked_120" gives a stack of 120, and the filter IRCUT comes from the name.
        Assert.Equal((true, 120L, "IRCUT"), (stacked.IsStacked, stacked.Stack.Value, stacked.Filter));
        Assert.Equal(".jpg", Path.GetExtension(Target(night, FileCategories.Result, "M 42").Files.Single().Name));
        Assert.Empty(night.GetCategory(FileCategories.Video).Items);

        // Global bias and darks: the calibrations go to the global categories, by pose for the darks
        ImportSourceDataModel global = new ImportSourceDataModel(ImportSourceTypes.Global);
        foreach (ImportFileDataModel file in await ImportSourceDataModel.ReadFiles(ImportSourceTypes.Global, Device("Calibrations",
            "Bias_1.0ms_Bin1_L_gain120_20231012-210000_-10.0C_0001.fit", "Dark_60.0s_Bin1_L_gain120_20231012-211000_-10.0C_0001.fit"), Filters))
            Assert.True(global.Add(file));
        Assert.Single(global.GetCategory(FileCategories.GlobalBias).Files);
        Assert.True(((ImportPoseDataModel)global.GetCategory(FileCategories.GlobalDark).Items.Single()).IsGlobal);
        // A global bias is refused by a night source, so `Add` returns false.
        Assert.False(night.Add(global.GetCategory(FileCategories.GlobalBias).Files[0]));
    }

    /// <summary>
    /// Replays the import's writes for the first ASIAIR night on an empty source database, then
    /// checks the rows and the target paths of the copied files.
    /// </summary>
    [Fact]
    public async Task ImportWritesRowsThatTheTreeOfTheSourceFindsAgain()
    {
        ImportSourceDataModel source = (await ASIAirNights())[0];
        string astro = Path.Combine(_dir, "Astro");
        Directory.CreateDirectory(astro);
        using SourceEngine engine = new SourceEngine(astro);
        DatabaseCommands commands = engine.Commands;
        // The source database needs its own catalog, targets and filters before files can point at
        // them.
        commands.ReferentialCatalogAdd(new DataRefCatalog { ID = 1, Name = "Messier", Directory = "Messier", Order = 1 });
        commands.ReferentialTargetAddBatch([new DataRefTarget { ID = "M31", Name = "Andromeda", CatalogID = 1 }, new DataRefTarget { ID = "M33", Name = "Triangle", CatalogID = 1 }]);
        commands.FilterAdd("Ha", "H alpha");
        commands.FilterAdd("L", "Luminance");

        // The writes of ImportPopupViewModel.ProcessSource for the night, its calibrations, lights and mosaic
        DataNight night = commands.NightAdd(null, null, source.Night.Date, null, null);
        ImportFileDataModel bias = source.GetCategory(FileCategories.Bias).Files.Single();
        commands.FileBiasAdd(night.ID, bias.Name);
        DataTarget m31 = commands.TargetAdd(night.ID, "M31");
        ImportPoseDataModel pose = (ImportPoseDataModel)Target(source, FileCategories.Light, "M31").Items.Single();
        foreach (ImportFileDataModel file in pose.Files)
            commands.FileLightAdd(m31.ID, file.Filter, file.Name, pose.Pose, file.Binning, file.Temperature, file.ISO, file.Gain, false, file.Stack, file.IsStacked);
        ImportMosaicDataModel panel = (ImportMosaicDataModel)Target(source, FileCategories.Mosaic, "M33").Items.Single();
        ImportFileDataModel mosaicFile = panel.Poses.Single().Files.Single();
        DataTarget m33 = commands.TargetAdd(night.ID, "M33");
        commands.FileMosaicAdd(m33.ID, mosaicFile.Filter, mosaicFile.Name, panel.MosaicX, panel.MosaicY, panel.Poses.Single().Pose, mosaicFile.Binning, mosaicFile.Temperature, mosaicFile.ISO, mosaicFile.Gain, false);

        // A second reading of the same file finds it (the import then only copies it again)
        Assert.NotNull(commands.FileLightDetailByFile(pose.Files[0].Name, night.ID, m31.ID));
        Assert.Equal(m31.ID, commands.TargetDetailAllByNightName(night.ID, "M31").ID);

        // The rows read back per night, and the file names where the import copied them
        List<DataFileLight> lights = commands.FileLightListAllByNight(night.ID);
        Assert.Equal(2, lights.Count);
        Assert.All(lights, p => Assert.Equal(("Ha", 300000L, "Bin1", 120L), (p.Filter.Code, p.Time.Value, p.Binning, p.Gain.Value)));
        SourceNightDataModel sourceNight = new SourceNightDataModel(night);
        // Night files go under year, then date, then night ID, as in 2023/2023-10-12/ID.
        string date = Path.Combine("2023", "2023-10-12", night.ID.ToString());
        Assert.Equal(Path.Combine(astro, "Bias", date, bias.Name), engine.GetFilename(FileCategories.Bias, commands.FileBiasListAllByNight(night.ID).Single().File, sourceNight));
        // Target lights sit under the target's system directory, then the same dated night folder.
        string light = Path.Combine(astro, commands.GetSystemDirectory("M31", TargetDirectories.Light), date, lights[0].File);
        Assert.Equal(light, engine.GetFilename(FileCategories.Light, lights[0].File, new SourceTargetDataModel(commands.TargetDetailAll(m31.ID))));
        DataFileMosaic mosaic = commands.FileMosaicListAllByNight(night.ID).Single();
        Assert.Equal((1L, 2L), (mosaic.PosX, mosaic.PosY));
        // A mosaic panel adds an "X-Y" subfolder, here "1-2", below the night folder.
        string panelFile = Path.Combine(astro, commands.GetSystemDirectory("M33", TargetDirectories.Light), date, "1-2", mosaicFile.Name);
        Assert.Equal(panelFile, engine.GetFilename(FileCategories.Mosaic, mosaic.File, new SourceTargetDataModel(commands.TargetDetailAll(m33.ID)), mosaic.PosX, mosaic.PosY));
    }

    [Fact]
    public async Task SeestarTargetIsStoredUnderItsSystemNameAndAnUnknownTargetIsRejected()
    {
        string seestar = Device("MyWorks",
            Path.Combine("M 42_sub", "Light_M 42_10.0s_IRCUT_20240115-201530.fit"),
            Path.Combine("C2023A3_sub", "Light_C2023A3_10.0s_IRCUT_20240115-211530.fit"));
        List<ImportFileDataModel> files = await ImportSourceDataModel.ReadFiles(ImportSourceTypes.Seestar, seestar, Filters);
        ImportSourceDataModel source = ImportSourceDataModel.ByNight(ImportSourceTypes.Seestar, files, date => new SourceNightDataModel(date), out List<string> rejects).Single();

        // The comet is not in the referential: its name is listed, its file stays out of the import
        Assert.Equal(["C2023A3"], rejects);
        Assert.Equal(1, source.TotalFiles);
        ImportTargetDataModel m42 = Assert.Single(source.GetCategory(FileCategories.Light).Items.Cast<ImportTargetDataModel>());
        // The folder name "M 42" is shown as is, while `Target` holds the system name M42.
        Assert.Equal(("M42", "M 42"), (m42.Target, m42.Name));

        // The writes of ImportPopupViewModel.ProcessSourceLight, on a source holding its copy of the referential's M42
        string astro = Path.Combine(_dir, "Astro");
        Directory.CreateDirectory(astro);
        using SourceEngine engine = new SourceEngine(astro);
        DatabaseCommands commands = engine.Commands;
        commands.ReferentialCatalogAdd(new DataRefCatalog { ID = 1, Name = "Messier", Directory = "Messier", Order = 1 });
        commands.ReferentialTargetAddBatch([new DataRefTarget { ID = "M42", Name = "Orion", CatalogID = 1 }]);
        commands.FilterAdd("IRCUT", "IR cut");
        DataNight night = commands.NightAdd(null, null, source.Night.Date, null, null);
        ImportPoseDataModel pose = (ImportPoseDataModel)m42.Items.Single();
        ImportFileDataModel file = pose.Files.Single();
        // The system name is what finds or creates the night's target.
        DataTarget target = commands.TargetDetailAllByNightName(night.ID, m42.Target) ?? commands.TargetAdd(night.ID, m42.Target);
        commands.FileLightAdd(target.ID, file.Filter, file.Name, pose.Pose, file.Binning, file.Temperature, file.ISO, file.Gain, false, file.Stack, file.IsStacked);

        DataFileLight light = commands.FileLightListAllByNight(night.ID).Single();
        // The stored file lands under the catalog directory of M42, not under the folder name "M
        // 42".
        string expected = Path.Combine(astro, @"Light\Messier\M42", "2024", "2024-01-15", night.ID.ToString(), file.Name);
        Assert.Equal(expected, engine.GetFilename(FileCategories.Light, light.File, new SourceTargetDataModel(commands.TargetDetailAll(target.ID))));
    }
}
