/*
 * DatabaseCommands of a SourceEngine are run on a database in a fresh temporary directory. A
 * second DatabaseEngine, opened on Datas.db in the same directory, inserts nights, targets and
 * files by raw SQL, and the asserts read those rows back through the commands, so both work on one
 * file. FillReferential loads a referential copy of 1201 targets that several tests use as fixture
 * data. Dispose closes the source, then the engine, then deletes the directory.
 */
using BradaRa.Client.Models.SourceManager;
using BradaRa.Common;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;
using Xunit;

namespace BradaRa.Tests;

/// <summary>
/// DatabaseCommands on equipment, filters, sites, results, parameters, referential copy, diagnostics, on a new source database.
/// Nights, targets and files are inserted with plain SQL (the part-1 commands are not used here).
/// </summary>
public class DatabaseMaterialsTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;
    private readonly DatabaseEngine _engine = new DatabaseEngine();
    private readonly SourceEngine _source;
    private readonly DatabaseCommands _commands;

    public DatabaseMaterialsTests()
    {
        _source = new SourceEngine(_dir);
        _commands = _source.Commands;
        // The raw engine opens Datas.db with the Optimist strategy and its third flag false.
        _engine.Open(Path.Combine(_dir, "Datas.db"), TransactionStrategies.Optimist, false);
    }

    public void Dispose()
    {
        // Both engines are disposed before the directory is deleted, since the database file lives
        // in it.
        _source.Dispose();
        _engine.Dispose();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// FormatSQL puts the values, DateTime and null included, into the {0}, {1}… placeholders.
    /// ExecuteInsert returns the new row's id, which the helpers below pass on as parent keys.
    /// </summary>
    private long Insert(string sql, params object[] values) => _engine.ExecuteInsert(_engine.FormatSQL(sql, values));

    private long AddNight(DateTime date, long? siteId, long? equipmentId) =>
        Insert("INSERT INTO NIGHT (NIG_DATE, SIT_ID, EQU_ID) VALUES ({0}, {1}, {2})", date, siteId, equipmentId);

    private long AddTarget(long nightId, string name) => Insert("INSERT INTO TARGET (NIG_ID, TAR_NAME) VALUES ({0}, {1})", nightId, name);

    private long AddLight(long targetId, string file, string filter) =>
        Insert("INSERT INTO FILE_LIGHT (TAR_ID, LIG_FILE, FIL_CODE) VALUES ({0}, {1}, {2})", targetId, file, filter);

    /// <summary>
    /// Fills the referential copy as SyncSourceRefPopupViewModel does: small tables first, then the targets by 500.
    /// Messier M1..M110 (M31 "Andromeda Galaxy", magnitude = number / 10), NGC1..NGC1090, Sh2155; constellation AND in autumn.
    /// </summary>
    private void FillReferential()
    {
        // Cleaning first means the copy holds only what follows.
        _commands.ReferentialClean();
        // Order differs from ID: Messier has ID 1 and Order 1, NGC has ID 3 and Order 2, Sharpless
        // has ID 2 and Order 3. This lets later asserts tell grouping by ID apart from display
        // order.
        _commands.ReferentialCatalogAdd(new DataRefCatalog() { ID = 1, Name = "Messier", Directory = "Messier", Order = 1 });
        _commands.ReferentialCatalogAdd(new DataRefCatalog() { ID = 2, Name = "Sharpless", Directory = "Sh2", Order = 3 });
        _commands.ReferentialCatalogAdd(new DataRefCatalog() { ID = 3, Name = "NGC", Directory = "NGC", Order = 2 });
        _commands.ReferentialQuadrantAdd(new DataRefQuadrant() { ID = 1, Name = "NQ1" });
        _commands.ReferentialSeasonAdd(new DataRefSeason() { ID = 4, Name = "Automne" });
        _commands.ReferentialTypeAdd(new DataRefType() { ID = 1, Name = "Galaxie" });
        _commands.ReferentialZoneAdd(new DataRefZone() { ID = 1, Name = "Nord" });
        _commands.ReferentialConstellationAdd(new DataRefConstellation() { ID = "AND", Label = "Andromède", SeasonID = 4, QuadrantID = 1, ZoneID = 1 });

        // 110 Messier targets, 1090 NGC targets and Sh2155 make 1201 in all. Only M31 gets
        // constellation AND, and Magnitude i / 10 runs from M20 at 2.0 to M24 at 2.4.
        List<DataRefTarget> targets = Enumerable.Range(1, 110)
            .Select(i => new DataRefTarget() { ID = "M" + i, CatalogID = 1, TypeID = 1, ConstellationID = i == 31 ? "AND" : null, Magnitude = i / 10.0 })
            .Concat(Enumerable.Range(1, 1090).Select(i => new DataRefTarget() { ID = "NGC" + i, CatalogID = 3 }))
            .Append(new DataRefTarget() { ID = "Sh2155", CatalogID = 2 }).ToList();
        // Index 30 is M31, since the list starts at M1.
        targets[30].Name = "Andromeda Galaxy";
        // Chunk(500) sends batches of 500, 500 and 201.
        foreach (DataRefTarget[] batch in targets.Chunk(500))
        {
            _commands.ReferentialTargetAddBatch(batch.ToList());
        }
    }

    [Fact]
    public void EquipmentFilterAndSiteAreAddedUpdatedAttachedAndDeleted()
    {
        DataEquipment equipment = _commands.EquipmentAdd("Lunette", "FL 480", "ASI2600", null, null, "EQ6", "ASIAir", false, false);
        equipment.Name = "Lunette 80";
        _commands.EquipmentUpdate(equipment);
        DataFilter filter = _commands.FilterAdd("LP", "Light");
        filter.Name = "Light Pollution";
        _commands.FilterUpdate(filter);
        DataSite site = _commands.SiteAdd("Col de l'Arpettaz", null, 45.7512, 6.4031);
        site.Description = "Plateau";
        _commands.SiteUpdate(site);

        DataEquipment readEquipment = Assert.Single(_commands.EquipmentList());
        Assert.Equal(("Lunette 80", "ASI2600", "EQ6"), (readEquipment.Name, readEquipment.Camera, readEquipment.Mount));
        Assert.Equal("Light Pollution", Assert.Single(_commands.FilterList()).Name);
        DataSite readSite = Assert.Single(_commands.SiteList());
        Assert.Equal(("Col de l'Arpettaz", "Plateau", 45.7512, 6.4031), (readSite.Name, readSite.Description, readSite.Latitude, readSite.Longitude));
        // With no night, light or bias yet, each attached count is 0.
        Assert.Equal(0, _commands.EquipmentAttached(equipment.ID) + _commands.FilterAttached("LP") + _commands.SiteAttached(site.ID));

        // A night at the site with the equipment, a light through the filter, a global bias of the equipment
        long nightId = AddNight(new DateTime(2024, 8, 12), site.ID, equipment.ID);
        long lightId = AddLight(AddTarget(nightId, "M31"), "l.fit", "LP");
        Insert("INSERT INTO GLOBAL_BIAS (GBI_FILE, EQU_ID) VALUES ({0}, {1})", "b.fit", equipment.ID);
        // The equipment counts twice, once for the night and once for the global bias. The filter
        // counts once through the light, and the site once through the night.
        Assert.Equal(2, _commands.EquipmentAttached(equipment.ID));
        Assert.Equal(1, _commands.FilterAttached("LP"));
        Assert.Equal(1, _commands.SiteAttached(site.ID));

        // Deleting removes the global bias along with its equipment, but keeps the light and its
        // night. The light loses its filter code, and the night loses its site and equipment.
        _commands.EquipmentDelete(equipment.ID);
        _commands.FilterDelete("LP");
        _commands.SiteDelete(site.ID);

        Assert.Empty(_commands.EquipmentList());
        Assert.Empty(_commands.FilterList());
        Assert.Empty(_commands.SiteList());
        Assert.Empty(_commands.DiagnosticGlobalBiasList());
        DataFileLight light = Assert.Single(_commands.DiagnosticFileLightList());
        Assert.Equal(lightId, light.ID);
        Assert.Null(light.FilterID);
        // The ?? gives null only when both the site and the equipment ids are cleared.
        Assert.Null(light.Target.Night.SiteID ?? light.Target.Night.EquipmentID);
    }

    [Fact]
    public void DefaultEquipmentSwitchesClearTheFlagOnTheOthers()
    {
        // The first equipment starts with both default flags set, the second with neither.
        DataEquipment first = _commands.EquipmentAdd("A", null, null, null, null, null, null, true, true);
        DataEquipment second = _commands.EquipmentAdd("B", null, null, null, null, null, null, false, false);

        _commands.EquipmentDefaultChange(second.ID);
        // EquipmentDefaultChange moves only Default to the second equipment and leaves
        // DefaultSeestar on the first; the assert expects the list in insertion order.
        Assert.Equal(new[] { (false, true), (true, false) }, _commands.EquipmentList().Select(e => (e.Default, e.DefaultSeestar)));

        _commands.EquipmentDefaultSeestarChange(second.ID);
        // EquipmentDefaultSeestarChange then moves the Seestar flag as well, so the second
        // equipment holds both flags.
        Assert.Equal(new[] { (false, false), (true, true) }, _commands.EquipmentList().Select(e => (e.Default, e.DefaultSeestar)));
        Assert.True(_commands.EquipmentDetail(second.ID).DefaultSeestar);
        Assert.False(_commands.EquipmentDetail(first.ID).Default);
    }

    [Fact]
    public void ReferentialCopyFilledInBatchesIsSearchedPagedCountedAndCleaned()
    {
        FillReferential();
        // The key is deleted before the add, so the stored value is 12 whatever the new database
        // held; GetParameter returns it as a string.
        _commands.ParameterDelete("REF_Version");
        _commands.ParameterAdd("REF_Version", "12");

        Assert.Equal("12", _commands.GetParameter("REF_Version"));
        Assert.Equal(1201, _commands.ReferentialTargetCount());
        // The catalogues come out as Messier, NGC, Sharpless, which matches both their names and
        // their Order values, not their IDs (1, 3, 2).
        Assert.Equal(new[] { Tuple.Create("Messier", 110L), Tuple.Create("NGC", 1090L), Tuple.Create("Sharpless", 1L) }, _commands.ReferentialTargetCountByCatalog());
        Assert.Equal(new[] { "Messier", "NGC", "Sharpless" }, _commands.ReferentialCatalogList().Select(c => c.Name));
        Assert.Equal("Sh2", _commands.ReferentialCatalogByID(2).Directory);
        Assert.Equal(3, _commands.ReferentialCatalogByCode("NGC").ID);
        Assert.Equal("Automne", _commands.ReferentialConstellationSelect("AND").Season.Name);
        Assert.Equal(new[] { "Automne" }, _commands.ReferentialSeasonList().Select(s => s.Name));

        // The collection screen's filter: name (id or common name), catalog, type, constellation, season, magnitudes
        Assert.Equal(22, _commands.ReferentialTargetCountFilter("m1", 1, null, null, null, null, null));
        // Upper-case ANDROMEDA still finds the common name Andromeda Galaxy.
        Assert.Equal(1, _commands.ReferentialTargetCountFilter("ANDROMEDA", null, null, null, null, null, null));
        // Type, constellation and season together leave only M31.
        Assert.Equal(1, _commands.ReferentialTargetCountFilter(null, null, 1, "AND", 4, null, null));
        // An empty name filters nothing, and both magnitude bounds are inclusive: 2.0 to 2.4 keeps
        // M20 to M24, five targets.
        Assert.Equal(5, _commands.ReferentialTargetCountFilter("", 1, null, null, null, 2.0, 2.4));

        // Pages start at 1, so page 2 of 50 holds the 51st to 100th Messier targets. They come in
        // numeric order, M51 to M100, not in text order, where M100 would follow M10.
        List<DataRefTarget> page = _commands.ReferentialTargetListPageFilter(2, 50, null, 1, null, null, null, null, null);
        Assert.Equal(50, page.Count);
        Assert.Equal(("M51", "M100"), (page[0].ID, page[49].ID));
        // Each row carries its joined catalogue. In the next assert, page 2 of 100 starts at the
        // 101st target, so skipping 9 reaches M110 and the two targets after it.
        Assert.Equal("Messier", page[0].Catalog.Directory);
        // A page follows the catalogues' IDs, as the collection groups it (CollectionCatalogDataModel), not their display order
        Assert.Equal(new[] { "M110", "Sh2155", "NGC1" }, _commands.ReferentialTargetListPageFilter(2, 100, null, null, null, null, null, null, null).Skip(9).Take(3).Select(t => t.ID));
        // Lower-case andromeda finds M31 alone, and the row carries its type and its
        // constellation's season.
        DataRefTarget m31 = _commands.ReferentialTargetListPageFilter(1, 10, "andromeda", null, null, null, null, null, null).Single();
        Assert.Equal(("M31", "Galaxie", "Automne"), (m31.ID, m31.Type.Name, m31.Constellation.Season.Name));
        // Detail also accepts the id in lower case.
        Assert.Equal("Andromeda Galaxy", _commands.ReferentialTargetDetail("m31").Name);

        // Cleaning empties every referential table that was filled above.
        _commands.ReferentialClean();
        Assert.Equal(0, _commands.ReferentialTargetCount());
        Assert.Empty(_commands.ReferentialCatalogList());
        Assert.Empty(_commands.ReferentialConstellationList());
        Assert.Empty(_commands.ReferentialTypeList());
        Assert.Empty(_commands.ReferentialQuadrantList());
    }

    [Fact]
    public void ResultsArePagedAndCountedByCatalog()
    {
        FillReferential();
        long nightId = AddNight(new DateTime(2024, 8, 12), null, null);
        // There are two results for M31, one with a night and one without. The M42 result has no
        // date, and the NGC7 result gets its night only through ResultUpdate.
        DataResult older = _commands.ResultAdd(nightId, "M31", "m31-a.jpg", new DateTime(2024, 8, 13, 1, 0, 0));
        DataResult newer = _commands.ResultAdd(null, "M31", "m31-b.jpg", new DateTime(2024, 9, 1, 22, 30, 0));
        _commands.ResultAdd(null, "M42", "m42.jpg", null);
        DataResult ngc = _commands.ResultAdd(null, "NGC7", "ngc7.jpg", new DateTime(2024, 9, 2));
        ngc.NightID = nightId;
        _commands.ResultUpdate(ngc);

        // By catalogue, Messier has 3 results (two for M31, one for M42) and NGC has 1; the three
        // distinct targets M31, M42 and NGC7 make ResultCountUnique 3.
        Assert.Equal(new[] { Tuple.Create("Messier", 3L), Tuple.Create("NGC", 1L) }, _commands.ResultCountByCatalog());
        Assert.Equal(3, _commands.ResultCountUnique());
        Assert.Equal(3, _commands.ResultCountFilter(null, 1, null, null, null));
        // "m31" with constellation AND and season 4 keeps both M31 results.
        Assert.Equal(2, _commands.ResultCountFilter("m31", null, null, "AND", 4));
        // Within M31, the newer result comes first.
        Assert.Equal(new[] { "m31-b.jpg", "m31-a.jpg", "m42.jpg", "ngc7.jpg" },
            _commands.ResultListPageFilter(1, 10, null, null, null, null, null).Select(r => r.File));
        List<DataResult> page = _commands.ResultListPageFilter(2, 3, null, null, null, null, null);
        // Page 2 of size 3 holds only the fourth result, NGC7, whose night came from ResultUpdate.
        Assert.Equal(new DateTime(2024, 8, 12), Assert.Single(page).Night.Date);

        // ResultLast gives the newest M31 result, and the referential detail counts its two
        // results as NbSources.
        Assert.Equal(newer.ID, _commands.ResultLast("M31").ID);
        Assert.Equal(2, _commands.ReferentialTargetDetail("M31").NbSources);
        // The two results linked to the night come back with the one added first ahead.
        Assert.Equal(new[] { older.ID, ngc.ID }, _commands.ResultListByNight(nightId).Select(r => r.ID));
        Assert.Equal(older.Date, _commands.ResultDetailByFile("m31-a.jpg").Date);

        // After the delete, lookup by file gives null and three results remain.
        _commands.ResultDelete(older.ID);
        Assert.Null(_commands.ResultDetailByFile("m31-a.jpg"));
        Assert.Equal(3, _commands.ResultList().Count);

        // Grouped by catalogue ID as the gallery groups a page (GalleryCatalogDataModel): Sharpless (2) before NGC (3)
        _commands.ResultAdd(null, "Sh2155", "sh2.jpg", null);
        Assert.Equal(new[] { "m31-b.jpg", "m42.jpg", "sh2.jpg", "ngc7.jpg" }, _commands.ResultListPageFilter(1, 10, null, null, null, null, null).Select(r => r.File));
    }

    [Fact]
    public void TargetIdsUnknownToTheReferentialAreNormalised()
    {
        FillReferential();
        // "Sh2-155" is not an id in the copy, which holds Sh2155. It appears in both a target and
        // a result, but is listed only once.
        AddTarget(AddNight(new DateTime(2024, 8, 12), null, null), "Sh2-155");
        _commands.ResultAdd(null, "Sh2-155", "sh2.jpg", null);
        Assert.Equal(new[] { "Sh2-155" }, _commands.GetInvalidTargets());

        // Afterwards nothing is reported invalid, and the result names Sh2155.
        _commands.UpdateInvalidID();

        Assert.Empty(_commands.GetInvalidTargets());
        Assert.Equal("Sh2155", Assert.Single(_commands.ResultList()).Target);
        DataTargetInfo info = _commands.DiagnosticTargetInfo("Sh2155");
        // CatalogName holds the catalogue's directory, Sh2, not its name, Sharpless.
        Assert.Equal(("Sh2", "Sh2155", (long?)2), (info.CatalogName, info.ID, info.CatalogID));
    }

    [Fact]
    public void DiagnosticListsFindTheRowsWhoseFileIsMissingOnDisk()
    {
        FillReferential();
        DateTime date = new DateTime(2024, 8, 12);
        long nightId = AddNight(date, null, null);
        // One statement inserts two bias rows for the same night, but only b1.fit is written on
        // disk.
        Insert("INSERT INTO FILE_BIAS (NIG_ID, BIA_FILE) VALUES ({0}, 'b1.fit'), ({0}, 'b2.fit')", nightId);
        AddLight(AddTarget(nightId, "M31"), "l1.fit", null);
        string biasDir = Path.Combine(_dir, "Bias", "2024", "2024-08-12", nightId.ToString());
        Directory.CreateDirectory(biasDir);
        File.WriteAllText(Path.Combine(biasDir, "b1.fit"), "");

        // The paths AssistanceViewModel.ProcessFileInDb builds from the rows
        DataFileBias missing = Assert.Single(_commands.DiagnosticFileBiasList(), file => !File.Exists(Path.Combine(_dir, "Bias",
            file.Night.Date.ToString("yyyy"), file.Night.Date.ToString("yyyy-MM-dd"), file.Night.ID.ToString(), file.File)));
        Assert.Equal("b2.fit", missing.File);
        DataFileLight light = Assert.Single(_commands.DiagnosticFileLightList());
        DataTargetInfo info = _commands.DiagnosticTargetInfo(light.Target.Name);
        // The light's path puts the catalogue directory and the target id between Light and the
        // date levels; for M31 that is Messier/M31.
        Assert.Equal(Path.Combine("Light", "Messier", "M31", "2024", "2024-08-12", nightId.ToString(), "l1.fit"),
            Path.Combine("Light", info.CatalogName, info.ID, light.Target.Night.Date.ToString("yyyy"), light.Target.Night.Date.ToString("yyyy-MM-dd"),
                light.Target.Night.ID.ToString(), light.File));
    }
}
