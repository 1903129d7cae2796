/*
 * A legacy source is laid out on disk: settings and night files are saved with DataContractFile
 * under .datas, and files sit under the old type and date folders. SourceEngine.Update then
 * converts it. The test checks the rows in the source database, the move of each file into the
 * year/date/night tree, the removal of the old folders and the copy in the save directory.
 * MainViewModel.Instance supplies the settings and the referential engine, so the class joins the
 * "MainViewModel" xUnit collection, whose tests do not run in parallel with each other.
 */
using System.Reflection;
using BradaRa.Client.Models;
using BradaRa.Client.Models.DataStructures;
using BradaRa.Client.Models.DataStructures.Compatibility;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels;
using BradaRa.Common.SourceData;
using BradaRa.Stubs;
using Xunit;

namespace BradaRa.Tests;

[Collection("MainViewModel")]
public class ConversionTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;

    public void Dispose()
    {
        // The referential is set on the shared MainViewModel instance, so it is disposed here
        // before the temporary directory that holds its database file is deleted.
        MainViewModel.Instance.Referential?.Dispose();
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void LegacySourceIsConvertedIntoTheDatabaseAndTheCurrentTree()
    {
        // A legacy source: settings (a site, a site without position, filters), nights, a bias, a flat, lights of M31; its results beside it
        string source = Path.Combine(_dir, "Astro");
        string results = Path.Combine(_dir, "Results");
        // The second site has no latitude or longitude. The asserts below expect only one site to
        // be converted and that site's night to end up with a null SiteID.
        Guid site = Guid.NewGuid(), siteWithoutPosition = Guid.NewGuid();
        DataContractFile.Save(new DeprecatedSourceSettings
        {
            Filters = [new TelescopeFilter { Code = "Ha", Name = "H-alpha" }, new TelescopeFilter { Code = "L", Name = "Luminance" }],
            Sites = [new ObservationSite { ID = site, Name = "Jardin", Latitude = 45.27, Longitude = 5.86 }, new ObservationSite { ID = siteWithoutPosition, Name = "Col" }],
        }, Path.Combine(source, ".datas", "settings.dat"));
        // Each night is saved as .datas/.nights/<year>/night_<yyyyMMdd>.dat.
        DataContractFile.Save(new DeprecatedNightInfo { Date = new DateTime(2024, 8, 12), Site = site, Title = "Andromède" }, Path.Combine(source, ".datas", ".nights", "2024", "night_20240812.dat"));
        DataContractFile.Save(new DeprecatedNightInfo { Date = new DateTime(2024, 9, 1), Site = siteWithoutPosition }, Path.Combine(source, ".datas", ".nights", "2024", "night_20240901.dat"));
        string bias = Write(source, "Bias", "2024-08-12", "Bias_1.0ms_Bin1_L_gain100_20240812-220000_-10.0C_0001.fit");
        string flat = Write(source, "Flat", "2024-08-12", "Flat_2.0ms_Bin1_Ha_gain100_20240812-221000_-10.0C_0001.fit");
        // The light was taken at 01:00 on 13 August but sits in the 2024-08-12 folder. The asserts
        // expect it on the night of the 12th, the rule GetNightDate shows for shots taken after
        // midnight.
        string light = Write(source, "Light", Path.Combine("M31", "2024-08-12"), "Light_M31_300.0s_Bin1_Ha_gain100_20240813-010000_-10.0C_0001.fit");
        string result = Write(results, "M31", "", "M31.jpg");

        // The settings of the program; the referential that StartupInitialize opens (it goes on to WPF popups, so it is set here)
        string save = Directory.CreateDirectory(Path.Combine(_dir, "Save")).FullName;
        AppSettings settings = MainViewModel.Instance.Settings.GetData();
        (settings.PathAstro, settings.PathResult, settings.PathSave, settings.AutoSave) = (source, results, save, true);
        ReferentialDatabaseBuilder.Build(Path.Combine(_dir, "Database.db"));
        // The string must match MainViewModel's private field name: if that name changes, GetField
        // returns null and the SetValue call throws.
        typeof(MainViewModel).GetField("_referential", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainViewModel.Instance, new ReferentialEngine(Path.Combine(_dir, "Database.db")));

        using SourceEngine engine = new SourceEngine(source);
        // With this .datas layout the engine must report IsToConvert; after Update, the .datas
        // folder is gone.
        Assert.True(engine.IsToConvert);
        engine.Update();

        Assert.False(Directory.Exists(Path.Combine(source, ".datas")));
        DatabaseCommands commands = engine.Commands;
        Assert.Equal(["H-alpha", "Luminance"], commands.FilterList().Select(p => p.Name).Order());
        DataSite jardin = Assert.Single(commands.SiteList());
        Assert.Equal(45.27, jardin.Latitude);

        List<DataNight> nights = commands.NightList().OrderBy(p => p.Date).ToList();
        Assert.Equal([new DateTime(2024, 8, 12), new DateTime(2024, 9, 1)], nights.Select(p => p.Date));
        Assert.Equal(jardin.ID, nights[0].SiteID);
        Assert.Equal("Andromède", nights[0].Title);
        Assert.Null(nights[1].SiteID);
        // The id of the first night links the bias and light rows and names the folder level under
        // each date.
        long night = nights[0].ID;

        // Files are looked up by their bare name, which is what Write returns.
        Assert.Equal(night, commands.FileBiasDetailAllByFile(bias, null).NightID);
        Assert.Equal("Ha", commands.FileFlatDetailAllByFile(flat, null).FilterID);
        DataFileLight lightRow = commands.FileLightDetailAllByFile(light, null, null);
        Assert.Equal(night, lightRow.Target.NightID);
        Assert.Equal("M31", lightRow.Target.Name);
        Assert.Equal("M31", Assert.Single(commands.ResultList()).Target);

        // The files stand in the current tree: <type>/yyyy/yyyy-MM-dd/<night>, lights and results under the catalogue
        ReferentialCommands referential = MainViewModel.Instance.Referential.Commands;
        // Bias and flat files land in <type>/<year>/<yyyy-MM-dd>/<night id>. The light gets the
        // same levels under the target's system directory, and the result goes straight into the
        // target's result directory with no date level.
        Assert.True(File.Exists(Path.Combine(source, "Bias", "2024", "2024-08-12", night.ToString(), bias)));
        Assert.True(File.Exists(Path.Combine(source, "Flat", "2024", "2024-08-12", night.ToString(), flat)));
        Assert.True(File.Exists(Path.Combine(source, referential.GetSystemDirectory("M31", TargetDirectories.Light), "2024", "2024-08-12", night.ToString(), light)));
        Assert.True(File.Exists(Path.Combine(source, referential.GetSystemDirectory("M31", TargetDirectories.Result), result)));
        // The old date and target folders have been removed.
        Assert.False(Directory.Exists(Path.Combine(source, "Bias", "2024-08-12")));
        Assert.False(Directory.Exists(Path.Combine(source, "Light", "M31")));

        // The save directory follows the new tree
        Assert.True(File.Exists(Path.Combine(save, "Bias", "2024", "2024-08-12", night.ToString(), bias)));
    }

    /// <summary>
    /// Creates the folder with any missing parents, writes a file whose content is its own name,
    /// and returns only the name. An empty directory puts the file straight under root/type, as
    /// with the result under Results/M31.
    /// </summary>
    private static string Write(string root, string type, string directory, string name)
    {
        string path = Directory.CreateDirectory(Path.Combine(root, type, directory)).FullName;
        File.WriteAllText(Path.Combine(path, name), name);
        return name;
    }
}
