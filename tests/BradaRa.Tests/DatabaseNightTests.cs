/*
 * Tests the night, target and file commands of the source database end to end against a real
 * SQLite file. Each test writes through `DatabaseCommands`, then reads back through the same
 * commands, a second `DatabaseEngine` opened on `Datas.db`, or the screens' data models. The
 * constructor seeds catalogs, types, referential targets, one filter, one site and one equipment,
 * so rows get IDs 1 and 2. It also plugs the source into the `MainViewModel` singleton, which is
 * why the class joins the "MainViewModel" xUnit collection: tests sharing that singleton then
 * never run in parallel.
 */
using System.Data.SQLite;
using System.Globalization;
using System.Reflection;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.FileManager;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Client.ViewModels;
using BradaRa.Common;
using BradaRa.Common.SourceData;
using Xunit;

namespace BradaRa.Tests;

/// <summary>
/// Nights, targets and files of the source database, on a database created from the program's own scripts.
/// </summary>
[Collection("MainViewModel")]
public class DatabaseNightTests : IDisposable
{
    /// <summary>
    /// A fresh temporary directory per test instance, so every test starts from an empty database
    /// and `Dispose` can delete it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;
    /// <summary>
    /// A second engine on the same file, used for seeding rows that have no command and for raw
    /// checks through `Scalar`.
    /// </summary>
    private readonly DatabaseEngine _engine = new DatabaseEngine();
    private readonly SourceEngine _source;
    private readonly DatabaseCommands _commands;

    public DatabaseNightTests()
    {
        _source = new SourceEngine(_dir);
        _commands = _source.Commands;
        // Opens `Datas.db` inside the directory handed to `SourceEngine`, so the seeded rows are
        // the ones the commands read.
        _engine.Open(Path.Combine(_dir, "Datas.db"), TransactionStrategies.Optimist, false);

        // Fixed IDs let the tests pass literal 1 or 2 as site, equipment or catalog. Only M31 and
        // NGC7000 exist as referential targets, and the only filter is "LP".
        _engine.Execute("INSERT INTO REF_CATALOG (CAT_ID, CAT_NAME, CAT_DIR, CAT_ORDER) VALUES (1, 'Messier', 'Messier', 1), (2, 'NGC', 'NGC', 2);" +
            "INSERT INTO REF_TYPE (TYP_ID, TYP_NAME) VALUES (1, 'Galaxie'), (2, 'Nebuleuse');" +
            "INSERT INTO REF_TARGET (TAR_ID, CAT_ID, TYP_ID) VALUES ('M31', 1, 1), ('NGC7000', 2, 2);" +
            "INSERT INTO FILTER (FIL_CODE, FIL_NAME) VALUES ('LP', 'Light pollution');" +
            "INSERT INTO SITE (SIT_NAME, SIT_LAT, SIT_LON) VALUES ('Jardin', 45.5, 5.9);" +
            "INSERT INTO EQUIPMENT (EQU_NAME) VALUES ('Lunette');");
        // The source the screens' models read and write through
        typeof(MainViewModel).GetField("_source", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainViewModel.Instance, _source);
    }

    /// <summary>
    /// Clears the singleton's source before disposing it, so later tests in the collection cannot
    /// reach a disposed engine. The directory is deleted last, after both engines have released the
    /// file.
    /// </summary>
    public void Dispose()
    {
        typeof(MainViewModel).GetField("_source", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(MainViewModel.Instance, null);
        _source.Dispose();
        _engine.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Returns the first column of the first row as a 64-bit integer; the query must yield at least
    /// one row with a non-null integer value.
    /// </summary>
    private long Scalar(string sql)
    {
        using SQLiteDataReader reader = _engine.GetReader(sql);
        reader.Read();
        return reader.GetInt64(0);
    }

    /// <summary>
    /// Writes a night with one file of each calibration kind and several target files, then checks
    /// that every read path used by the screens finds them with their joined site, equipment,
    /// filter, target and night.
    /// </summary>
    [Fact]
    public void NightWithCalibrationsAndTargetFilesIsReadBackByTheScreens()
    {
        // Site 1 is "Jardin" and equipment 1 is "Lunette", so the detail read below must join both
        // names.
        DataNight night = _commands.NightAdd(1, 1, new DateTime(2024, 8, 12), "Perseides", null);
        _commands.FileBiasAdd(night.ID, "bias_1.fit");
        _commands.FileDarkAdd(night.ID, "dark_1.fit", 60000);
        _commands.FileFlatAdd(night.ID, "flat_1.fit", "LP", "1x1");
        DataTarget target = _commands.TargetAdd(night.ID, "M31");
        _commands.FileLightAdd(target.ID, "LP", "light_1.fit", 60000, "1x1", -10, null, 120, false, null, false);
        _commands.FileLightAdd(target.ID, "LP", "light_2.fit", 60000, "1x1", -10, null, 120, false, null, false);
        // Panel at position (1, 2) with a 30000 ms pose and ISO 800; the summary keeps its time
        // apart from the lights.
        _commands.FileMosaicAdd(target.ID, null, "mosaic_1.fit", 1, 2, 30000, "2x2", null, 800, null, false);
        _commands.FileVideoAdd(target.ID, "moon.mp4", 90000, false);

        DataNight detail = _commands.NightDetailAll(night.ID);
        Assert.Equal(("Jardin", "Lunette", new DateTime(2024, 8, 12)), (detail.Site.Name, detail.Equipment.Name, detail.Date));
        // One bias, one dark and one flat were added, so each total is 1.
        Assert.Equal((1L, 1L, 1L), (detail.TotalBias, detail.TotalDark, detail.TotalFlat));

        // A null night lets the lookup match the file on any night, while `night.ID + 1` names a
        // night that was never created and yields null.
        Assert.Equal(night.ID, _commands.FileBiasDetailAllByFile("bias_1.fit", null).Night.ID);
        Assert.Null(_commands.FileBiasDetailByFile("bias_1.fit", night.ID + 1));
        Assert.Equal("Light pollution", _commands.FileFlatDetailAllByFile("flat_1.fit", night.ID).Filter.Name);
        DataFileLight light = _commands.FileLightDetailAllByFile("light_2.fit", null, null);
        Assert.Equal(("Light pollution", "M31", new DateTime(2024, 8, 12), 120L), (light.Filter.Name, light.Target.Name, light.Target.Night.Date, light.Gain));
        DataFileMosaic mosaic = _commands.FileMosaicListByTarget(target.ID).Single();
        Assert.Equal((1L, 2L, 800L), (mosaic.PosX, mosaic.PosY, mosaic.ISO));
        Assert.Equal(90000, _commands.FileVideoListAllByNight(night.ID).Single().Time);
        // A file-manager entry built with the Light category for a `.mp4` resolves to the video
        // row of that night and target, so both IDs must match.
        Assert.Equal(_commands.FileVideoListAllByNight(night.ID).Single().ID, new FileManagerFileDataModel("moon.mp4", FileCategories.Light, night.ID, target.ID, null).ID);
        // The name is given in lower case and still finds M31, so the lookup by night and name
        // ignores case here.
        Assert.Equal(target.ID, _commands.TargetDetailAllByNightName(night.ID, "m31").ID);
        // The system directory joins the `Light` folder, the catalog's `CAT_DIR` "Messier" and the
        // target ID.
        Assert.Equal(@"Light\Messier\M31", _commands.GetSystemDirectory("M31", TargetDirectories.Light));

        // Round-trip of an update: the flag set on the read object must be stored by
        // `FileLightUpdate` and seen by a fresh read.
        light.Ignore = true;
        _commands.FileLightUpdate(light);
        Assert.True(_commands.FileLightDetailByFile("light_2.fit", night.ID, target.ID).Ignore);

        // One summary row per target of the night. Its poses group files by filter and kind, and a
        // dark of the same 60000 ms time is counted alongside the lights.
        DataNightTargetSummary summary = _commands.NightTargetListSummary(night.ID).Single();
        Assert.Equal("M31", summary.ID);
        DataNightTargetSummaryItem lights = summary.Poses.Single(p => p.FilterID == "LP");
        // Two 60000 ms LP lights give `CountLight` 2, and the single 60000 ms dark gives
        // `CountDark` 1.
        Assert.Equal((60000L, 2L, 1L), (lights.Time, lights.CountLight, lights.CountDark));
        Assert.Equal((30000L, 1L), (summary.Poses.Single(p => p.CountMosaic > 0).Time, summary.Poses.Single(p => p.CountMosaic > 0).CountMosaic));
        Assert.Equal(90000, summary.Poses.Single(p => p.IsVideo).Time);
    }

    /// <summary>
    /// Checks that choices made on the edit copy of a data model (`Modify`) survive `Apply` and the
    /// following save to the database.
    /// </summary>
    [Fact]
    public void EditedFilesKeepTheirNightTargetAndFilterOnceApplied()
    {
        // Nights without site or equipment; the second one holds both targets, the first only
        // receives the dark below.
        DataNight first = _commands.NightAdd(null, null, new DateTime(2024, 8, 12), null, null);
        DataNight second = _commands.NightAdd(null, null, new DateTime(2024, 8, 13), null, null);
        DataTarget m31 = _commands.TargetAdd(second.ID, "M31");
        DataTarget ngc7000 = _commands.TargetAdd(second.ID, "NGC7000");
        _commands.FileLightAdd(m31.ID, null, "light_1.fit", 60000, null, null, null, null, false, null, false);

        // A target read without its night still names it
        Assert.Equal(second.ID, new SourceTargetDataModel(_commands.TargetDetail(m31.ID)).GetData().NightID);

        // Another target and a filter chosen on the edit copy of a light stay on the light once applied, and at its next save
        SourceFileLightDataModel light = new SourceFileLightDataModel(_commands.FileLightDetailAllByFile("light_1.fit", null, null));
        // `Edit` prepares the `Modify` copy; changes go there and reach the model only through
        // `Apply`.
        light.Edit();
        light.Modify.Target = new SourceTargetDataModel(_commands.TargetDetailAll(ngc7000.ID));
        light.Modify.Filter = new SourceFilterDataModel(_commands.FilterList().Single());
        light.Apply();
        // After `Apply`, the model itself shows the target and filter picked on the copy.
        Assert.Equal(("NGC7000", "LP"), (light.Target.Name, light.Filter.Code));
        _commands.FileLightUpdate(light.GetData());
        // The row read back by file name carries the new target ID and filter code, proving
        // `GetData` handed them to the update.
        Assert.Equal((ngc7000.ID, "LP"), (_commands.FileLightDetailByFile("light_1.fit").TargetID, _commands.FileLightDetailByFile("light_1.fit").FilterID));

        // A new dark keeps the night chosen on its edit copy
        SourceFileDarkDataModel dark = new SourceFileDarkDataModel("dark_1.fit");
        // A dark built only from a file name gets its night solely from the edit copy, so the
        // saved row must point at the first night.
        dark.Modify.Night = new SourceNightDataModel(_commands.NightDetailAll(first.ID));
        dark.Apply();
        _commands.FileDarkUpdate(dark.GetData());
        Assert.Equal((first.ID, first.ID), (dark.Night.ID, _commands.FileDarkDetailByFile("dark_1.fit").NightID));

        // A new global bias, of the equipment chosen on its edit copy
        SourceGlobalBiasDataModel bias = new SourceGlobalBiasDataModel("bias_1.fit");
        // The single seeded equipment has ID 1, which the row must hold after `Apply`, with no
        // explicit update call in this test.
        bias.Modify.Equipment = new SourceEquipmentDataModel(_commands.EquipmentList().Single());
        bias.Apply();
        Assert.Equal((1L, (long?)1L), (bias.Equipment.ID, _commands.GlobalBiasDetailByFile("bias_1.fit").EquipmentID));
    }

    /// <summary>
    /// Checks paging, counting and filtering of the night list, then a search filter model whose
    /// cleared site must stay cleared.
    /// </summary>
    [Fact]
    public void NightPagesAndFilters()
    {
        // Five nights on 1 to 5 March at 21:00. Odd days get site 1, so days 1, 3 and 5 share a
        // site. Days 1 to 3 hold M31 and days 4 and 5 hold NGC7000.
        for (int day = 1; day <= 5; day++)
        {
            DataNight night = _commands.NightAdd(day % 2 == 1 ? 1 : null, null, new DateTime(2024, 3, day, 21, 0, 0), null, null);
            _commands.TargetAdd(night.ID, day <= 3 ? "M31" : "NGC7000");
        }

        // Nights come newest first (5, 4, 3, 2, 1); page 2 of size 2 skips days 5 and 4 and
        // returns 3 and 2.
        Assert.Equal(new[] { 3, 2 }, _commands.NightListPageFilter(2, 2, null, null, null, null, null, null, null).Select(n => n.Date.Day));
        // Page 3 of size 2 holds only the last night, day 1; an empty search text filters nothing
        // here.
        Assert.Equal(new[] { 1 }, _commands.NightListPageFilter(3, 2, "", null, null, null, null, null, null).Select(n => n.Date.Day));
        Assert.Equal(5, _commands.NightCountFilter(null, null, null, null, null, null, null));
        // The text "m3" matches the M31 target of days 1 to 3, whatever the case, giving 3.
        Assert.Equal(3, _commands.NightCountFilter("m3", null, null, null, null, null, null));
        // Bounds of 2 and 4 March keep days 4, 3 and 2, both ends included, still newest first.
        Assert.Equal(new[] { 4, 3, 2 }, _commands.NightListPageFilter(1, 10, null, new DateTime(2024, 3, 2), new DateTime(2024, 3, 4), null, null, null, null).Select(n => n.Date.Day));
        // Site 1 keeps the odd days, newest first.
        Assert.Equal(new[] { 5, 3, 1 }, _commands.NightListPageFilter(1, 10, null, null, null, 1, null, null, null).Select(n => n.Date.Day));
        Assert.Equal(2, _commands.NightCountFilter(null, null, null, null, null, 2, null));
        // With site 1 (days 1, 3, 5) and the last argument 1, two nights remain.
        Assert.Equal(2, _commands.NightCountFilter(null, null, null, 1, null, null, 1));

        // A site cleared in the search popup stays cleared at the next edit of the filter (FilterDataModel.GetData)
        FilterDataModel filter = new FilterDataModel(new FilterData { Site = _commands.SiteList().Single() });
        filter.Edit();
        filter.Modify.Site = null;
        filter.Apply();
        // A second `Edit` and `Apply` without changes must not bring the old site back from the
        // data.
        filter.Edit();
        filter.Apply();
        // A null site and equipment lift those filters, so all five nights count.
        Assert.Equal(5, _commands.NightCountFilter(null, null, null, filter.Site?.ID, filter.Equipment?.ID, null, null));
    }

    /// <summary>
    /// Replays the merge popup's steps, checks that everything ends up on the destination night,
    /// then that deleting a target also removes its files.
    /// </summary>
    [Fact]
    public void MergedNightLeavesEverythingOnTheDestinationAndDeletesRemoveChildren()
    {
        DataNight source = _commands.NightAdd(null, null, new DateTime(2024, 8, 12), null, null);
        DataNight destination = _commands.NightAdd(null, null, new DateTime(2024, 8, 13), null, null);
        _commands.FileBiasAdd(source.ID, "bias_1.fit");
        _commands.FileLightAdd(_commands.TargetAdd(source.ID, "M31").ID, null, "light_1.fit", 1000, null, null, null, null, false, null, false);
        // A result row for the source night, seeded through SQL, since the checks below read it
        // back only by raw query.
        _engine.Execute(_engine.FormatSQL("INSERT INTO RESULT (RES_FILE, RES_TARGET, NIG_ID) VALUES ('m31.jpg', 'M31', {0})", source.ID));

        // What the merge popup does: the files again on the destination, then merge and delete
        foreach (DataFileBias bias in _commands.FileBiasListAllByNight(source.ID))
        {
            _commands.FileBiasAdd(destination.ID, bias.File);
        }
        // Each light is re-added under a target of the same name on the destination, which is
        // found or else created, so one target per name is kept.
        foreach (DataFileLight light in _commands.FileLightListAllByNight(source.ID))
        {
            DataTarget target = _commands.TargetDetailAllByNightName(destination.ID, light.Target.Name) ?? _commands.TargetAdd(destination.ID, light.Target.Name);
            _commands.FileLightAdd(target.ID, light.FilterID, light.File, light.Time, light.Binning, light.Temperature, light.ISO, light.Gain, light.Ignore, light.Stack, light.Stacked);
        }
        // Merge runs after the files are copied and before the source night is deleted.
        _commands.NightMerge(source.ID, destination.ID);
        _commands.NightDelete(source.ID);

        Assert.Null(_commands.NightDetail(source.ID));
        Assert.Equal(destination.ID, _commands.FileBiasDetailAllByFile("bias_1.fit", null).NightID);
        Assert.Equal(destination.ID, _commands.FileLightDetailAllByFile("light_1.fit", null, null).Target.NightID);
        // The result row seeded on the source night now points at the destination.
        Assert.Equal(destination.ID, Scalar("SELECT NIG_ID FROM RESULT"));
        // One target and one bias remain: the source's copies went with the deleted night, and no
        // duplicate was left.
        Assert.Equal((1L, 1L), (Scalar("SELECT COUNT(*) FROM TARGET"), Scalar("SELECT COUNT(*) FROM FILE_BIAS")));

        DataTarget kept = _commands.TargetListByNight(destination.ID).Single();
        _commands.FileVideoAdd(kept.ID, "moon.mp4", 1000, false);
        // Deleting the target removes its light and its video as well.
        _commands.TargetDelete(kept.ID);
        Assert.Null(_commands.FileLightDetailByFile("light_1.fit"));
        Assert.Equal(0, Scalar("SELECT COUNT(*) FROM FILE_VIDEO"));
    }

    /// <summary>
    /// Checks the totals across all nights: counts per file kind and summed times, with stacked
    /// files weighted by their stack size.
    /// </summary>
    [Fact]
    public void SummaryTotalsEveryNight()
    {
        DataNight first = _commands.NightAdd(null, null, new DateTime(2024, 8, 12), null, null);
        DataNight second = _commands.NightAdd(null, null, new DateTime(2024, 8, 13), null, null);
        _commands.FileBiasAdd(first.ID, "bias_1.fit");
        _commands.FileDarkAdd(second.ID, "dark_1.fit", 1000);
        long target = _commands.TargetAdd(second.ID, "M31").ID;
        _commands.FileLightAdd(target, null, "light_1.fit", 60000, null, null, null, null, false, null, false);
        // A stacked light with stack 30 and a 10000 ms pose; it counts as a light as well as a
        // stacked file.
        _commands.FileLightAdd(target, null, "stacked_1.fit", 10000, null, null, null, null, false, 30, true);
        _commands.FileMosaicAdd(target, null, "mosaic_1.fit", 1, 1, 5000, null, null, null, null, false);
        _commands.FileVideoAdd(target, "moon.mp4", 90000, false);

        DataNightSummary summary = _commands.NightsSummary();
        // Two nights, one bias, one dark, no flat, two lights (the stacked one included), one
        // mosaic and one stacked file.
        Assert.Equal((2L, 1L, 1L, 0L, 2L, 1L, 1L), (summary.TotalNight, summary.TotalBias, summary.TotalDark, summary.TotalFlat, summary.TotalLight, summary.TotalMosaic, summary.TotalStacked));
        // Light time is 60000 + 10000 = 70000 ms. Stacked time is 30 × 10000 = 300000 ms. Mosaic
        // and video keep their own 5000 and 90000 ms.
        Assert.Equal((70000L, 5000L, 300000L, 90000L), (summary.TimeLight, summary.TimeMosaic, summary.TimeStacked, summary.TimeVideo));
    }

    /// <summary>
    /// Under a culture that writes decimals with a comma, text holding apostrophes and fractional
    /// coordinates must be stored and read back unchanged.
    /// </summary>
    [Fact]
    public void QuotedTextAndFrenchDecimalsAreStoredUnchanged()
    {
        // The current culture is saved and restored in `finally`, so the French culture cannot
        // leak into later tests.
        CultureInfo culture = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            // Confirms that the culture switch took effect before any SQL is built.
            Assert.Equal("0,5", 0.5.ToString());
            // Site 2, whose name holds an apostrophe and whose coordinates hold decimals, goes
            // through `FormatSQL` rather than a command.
            _engine.Execute(_engine.FormatSQL("INSERT INTO SITE (SIT_NAME, SIT_LAT, SIT_LON) VALUES ({0}, {1}, {2})", "Col de l'été", 44.123456, -1.5));
            DataNight night = _commands.NightAdd(2, null, new DateTime(2024, 8, 12, 22, 30, 15), "l'été", "Nuit d'août");

            // Search by site 2 with a partial title "l'ét" must find the night and return its
            // text, time of day and joined site as stored.
            DataNight detail = _commands.NightSearch(null, null, 2, null, "l'ét", null).Single();
            Assert.Equal(("l'été", "Nuit d'août", new DateTime(2024, 8, 12, 22, 30, 15)), (detail.Title, detail.Description, detail.Date));
            Assert.Equal(("Col de l'été", 44.123456, -1.5), (detail.Site.Name, detail.Site.Latitude, detail.Site.Longitude));
            // Search by calendar day and site finds the night set at 22:30, so the time of day
            // does not stop a match.
            Assert.Equal(night.ID, _commands.NightSearch(new DateTime(2024, 8, 12), 2, null).Single().ID);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
