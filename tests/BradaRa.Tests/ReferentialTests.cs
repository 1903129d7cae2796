/*
 * Checks the referential database end to end. Each test builds a new database file in its own
 * temporary folder with ReferentialDatabaseBuilder, opens it through ReferentialEngine and queries
 * it through Commands. The queries covered are counts against lists, target search and detail,
 * system names and directories, and parameters.
 */
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.SourceManager;
using BradaRa.Common.ReferentialData;
using BradaRa.Stubs;
using Xunit;

namespace BradaRa.Tests;

public class ReferentialTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder and database.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;
    private readonly ReferentialEngine _referential;

    public ReferentialTests()
    {
        string file = Path.Combine(_dir, "Database.db");
        ReferentialDatabaseBuilder.Build(file);
        _referential = new ReferentialEngine(file);
    }

    public void Dispose()
    {
        // The engine is disposed before the recursive delete so that the database file inside the
        // folder is closed first.
        _referential.Dispose();
        Directory.Delete(_dir, true);
    }

    private ReferentialCommands Commands => _referential.Commands;

    [Fact]
    public void SyncCountsMatchTheListsItCopies()
    {
        // Each count query must agree with the number of rows its list query returns.
        Assert.Equal(Commands.CatalogCount(), Commands.CatalogList().Count);
        Assert.Equal(Commands.QuadrantCount(), Commands.QuadrantList().Count);
        Assert.Equal(Commands.SeasonCount(), Commands.SeasonList().Count);
        Assert.Equal(Commands.TypeCount(), Commands.TypeList().Count);
        Assert.Equal(Commands.ZoneCount(), Commands.ZoneList().Count);
        Assert.Equal(Commands.ConstellationCount(), Commands.ConstellationList().Count);
        Assert.Equal(Commands.TargetCount(), Commands.TargetList().Count);
        Assert.True(Commands.TargetCount() > 20);

        // the sync renames the folders of catalogues 2 and 7
        Assert.Equal("Sharpless", Commands.CatalogList().Single(c => c.ID == 2).Directory);
        Assert.Equal("LDN", Commands.CatalogList().Single(c => c.ID == 7).Directory);
        // A constellation carries its season, quadrant and zone as joined objects.
        DataRefConstellation cygnus = Commands.ConstellationList().Single(c => c.ID == "Cyg");
        Assert.Equal("Deneb", cygnus.MainStar);
        Assert.Equal("Été", cygnus.Season.Name);
        Assert.Equal("NQ4", cygnus.Quadrant.Name);
        Assert.Equal("Boréale", cygnus.Zone.Name);
        Assert.Equal("Verseau", Commands.ConstellationSelect("Aqr").Label);
    }

    [Fact]
    public void TargetSearchFindsPartOfANameInAnotherCase()
    {
        // The search ignores case and matches part of a name, and Assert.Single requires exactly
        // one hit.
        DataRefTarget target = Assert.Single(Commands.TargetSearch("ANDROM"));
        Assert.Equal("M31", target.ID);
        Assert.Equal("Messier", target.Catalog.Name);
        Assert.Equal("Galaxie", target.Type.Name);

        // The query keeps its hyphen and still finds the target whose ID, Sh2155, has none.
        Assert.Equal("Sh2155", Assert.Single(Commands.TargetSearch("Sh2-15")).ID);
    }

    [Fact]
    public void TargetDetailJoinsCatalogConstellationAndType()
    {
        DataRefTarget target = Commands.TargetDetail("NGC7000");

        Assert.Equal("C20", target.Caldwell);
        Assert.Equal(314.7713, target.RightAssencion);
        Assert.Equal(4.0, target.Magnitude);
        Assert.Equal("NGC", target.Catalog.Directory);
        Assert.Equal("Cygne", target.Constellation.Label);
        Assert.Equal("Été", target.Constellation.Season.Name);
        Assert.Equal("Nébuleuse en émission", target.Type.Name);
        // An unknown ID gives null rather than an exception.
        Assert.Null(Commands.TargetDetail("M999"));
    }

    [Fact]
    public void SystemNameAndDirectoriesOfATarget()
    {
        // An alternate designation maps to the target ID (NGC224 gives M31), and hyphens or spaces
        // are dropped: Sh2-155 gives Sh2155, LDN 1235 gives LDN1235.
        Assert.Equal("M31", Commands.GetSystemName("NGC224"));
        Assert.Equal("Sh2155", Commands.GetSystemName("Sh2-155"));
        Assert.Equal("LDN1235", Commands.GetSystemName("LDN 1235"));

        // The path is the TargetDirectories kind, then the catalog Directory, then the system
        // name, joined by backslashes. Sh2-155 is normalized first, so it lands under Sharpless.
        Assert.Equal("Light\\Messier\\M31", Commands.GetSystemDirectory("M31", TargetDirectories.Light));
        Assert.Equal("Light\\Sharpless\\Sh2155", Commands.GetSystemDirectory("Sh2-155", TargetDirectories.Light));
        Assert.Equal("Result\\Sharpless\\Sh2155", Commands.GetSystemDirectory(Commands.TargetDetail("Sh2155"), TargetDirectories.Result));
        // A name that resolves to no target gives null.
        Assert.Null(Commands.GetSystemDirectory("Nowhere", TargetDirectories.Light));
    }

    [Fact]
    public void ReferentialVersionAndMissingDatabase()
    {
        Assert.Equal("1", Commands.GetParameter("REF_Version"));
        Assert.Null(Commands.GetParameter("Unknown"));

        using ReferentialEngine missing = new ReferentialEngine(Path.Combine(_dir, "Missing.db"));
        Assert.Null(missing.Commands);
    }
}
