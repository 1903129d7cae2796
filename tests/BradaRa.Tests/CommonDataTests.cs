/*
 * Helpers of BradaRa.Common are run against real SQLite. The reader conversions and a
 * DataFileLight work on rows made by a single SELECT on an in-memory connection, while
 * DatabaseEngine locking and commit failure use a database file in a fresh temporary directory.
 * Smaller tests cover the night-date rule, the licence file's encrypted round trip and the global
 * maps model's choice of files. Each test instance owns its directory, which is deleted with its
 * contents in Dispose.
 */
using System.Data.SQLite;
using BradaRa.Common;
using BradaRa.Common.Licencing;
using BradaRa.Common.SourceData;
using Xunit;

namespace BradaRa.Tests;

public class CommonDataTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>
    /// Runs the query and asserts that it yields a row, so callers get a reader already positioned
    /// on that first row and must dispose it themselves.
    /// </summary>
    private SQLiteDataReader Query(SQLiteConnection connection, string sql)
    {
        SQLiteDataReader reader = new SQLiteCommand(sql, connection).ExecuteReader();
        Assert.True(reader.Read());
        return reader;
    }

    [Fact]
    public void ReaderHelpersConvertNullsNumbersAndDates()
    {
        DateTime date = new DateTime(2024, 8, 12, 23, 45, 10);
        using SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:");
        connection.Open();
        using SQLiteDataReader reader = Query(connection, "SELECT NULL AS N, 42 AS I, 1.5 AS D, " + date.ToDbDate() + " AS DT, 'x' AS S");

        Assert.Null(reader["N"].FromDbString());
        Assert.Null(reader["N"].FromDbLongNullable());
        Assert.Null(reader["N"].FromDbDateNullable());
        // The same NULL gives null from the nullable readers, but 0 from FromDbLongStrict and
        // false from FromDbBool; the integer 42 reads as true.
        Assert.Equal(0, reader["N"].FromDbLongStrict());
        Assert.False(reader["N"].FromDbBool());
        Assert.Equal(42, reader["I"].FromDbLong());
        Assert.True(reader["I"].FromDbBool());
        Assert.Equal(1.5, reader["D"].FromDbDouble());
        Assert.Equal(date, reader["DT"].FromDbDate());
        // HasColumn finds column S when asked for "s", so the name match ignores case; a column
        // absent from the row gives false.
        Assert.True(Extensions.HasColumn(reader, "s"));
        Assert.False(Extensions.HasColumn(reader, "SUB_NAME"));
    }

    [Fact]
    public void NightDateOfAShotTakenAfterMidnightIsTheDayBefore()
    {
        // A shot at 02:30 on the 12th belongs to the night that began on the 11th, while one at
        // 22:00 stays on its own day; times in between are not checked here.
        Assert.Equal(new DateTime(2024, 8, 11), new DateTime(2024, 8, 12, 2, 30, 0).GetNightDate());
        Assert.Equal(new DateTime(2024, 8, 12), new DateTime(2024, 8, 12, 22, 0, 0).GetNightDate());
    }

    [Fact]
    public void LightInitialisedFromAJoinedRow()
    {
        using SQLiteConnection connection = new SQLiteConnection("Data Source=:memory:");
        connection.Open();
        using SQLiteDataReader reader = Query(connection,
            "SELECT 7 AS LIG_ID, 'a.fit' AS LIG_FILE, '2x2' AS LIG_BINNING, 120 AS LIG_GAIN, NULL AS LIG_ISO, -10 AS LIG_TEMP, 60000 AS LIG_TIME, " +
            "NULL AS LIG_STACK, 1 AS LIG_IGNORE, 0 AS LIG_STACKED, 'LP' AS FIL_CODE, 'Light pollution' AS FIL_NAME, 3 AS TAR_ID, 'M31' AS TAR_NAME, " +
            "5 AS NIG_ID, 20240812000000 AS NIG_DATE, 'T' AS NIG_TITLE, NULL AS NIG_DESCRIPTION, 2 AS SIT_ID, NULL AS EQU_ID, " +
            "'Home' AS SIT_NAME, NULL AS SIT_DESCRIPTION, 45.5 AS SIT_LAT, 5.9 AS SIT_LON");

        DataFileLight light = new DataFileLight();
        // All five flags are true. The asserts then find filter, target, night and site objects
        // built from the joined columns, and EQU_ID NULL leaves the night's Equipment null.
        light.Initialize(reader, true, true, true, true, true);

        Assert.Equal(7, light.ID);
        // LIG_ISO NULL gives a null ISO, and LIG_IGNORE 1 gives true.
        Assert.Null(light.ISO);
        Assert.True(light.Ignore);
        Assert.Equal("Light pollution", light.Filter.Name);
        Assert.Equal("M31", light.Target.Name);
        Assert.Equal(new DateTime(2024, 8, 12), light.Target.Night.Date);
        Assert.Equal(45.5, light.Target.Night.Site.Latitude);
        Assert.Null(light.Target.Night.Equipment);
    }

    [Fact]
    public void EngineKeepsItsLockWhileAReaderIsOpenAndReportsAFailedCommit()
    {
        using DatabaseEngine engine = new DatabaseEngine();
        engine.Open(Path.Combine(_dir, "Engine.db"), TransactionStrategies.Pessimistic, true);
        // The foreign key of C is deferred, so a bad reference is only checked when the
        // transaction commits. The SQLiteException expected below also needs foreign keys to be
        // enforced on the engine's connection.
        engine.Execute("CREATE TABLE P (ID INTEGER PRIMARY KEY); CREATE TABLE C (PID INTEGER REFERENCES P (ID) DEFERRABLE INITIALLY DEFERRED); INSERT INTO P VALUES (1)");

        Task insert;
        // While this reader is open, the insert started on another thread must not finish within
        // 300 ms, which shows the engine holds its lock for the reader's lifetime. Once the using
        // block disposes the reader, the insert has 5 s to complete.
        using (SQLiteDataReader reader = engine.GetReader("SELECT ID FROM P"))
        {
            insert = Task.Run(() => engine.Execute("INSERT INTO P VALUES (2)"));
            Assert.False(insert.Wait(300));
            Assert.True(reader.Read());
        }
        Assert.True(insert.Wait(5000));

        // The deferred key fails at the commit: its own error, and the engine stays usable
        Assert.Throws<SQLiteException>(() => engine.Execute("INSERT INTO C VALUES (5)"));
        // Running the valid insert on another thread with a 5 s wait means a lock left behind by
        // the failed commit fails the test rather than hanging it.
        Assert.True(Task.Run(() => engine.Execute("INSERT INTO C VALUES (1)")).Wait(5000));
    }

    [Fact]
    public void LicenceFileRoundTripsEncrypted()
    {
        string file = Path.Combine(_dir, "Licence.bal");
        LicenceFile licences = new LicenceFile();
        licences.Licences.Add(new LicenceUser { Email = "astro@example.org", Licence = "KEY-1", Rights = [BradaRaRights.AstroAll] });
        // The e-mail must not appear in the saved file's text, yet Load must give back the e-mail,
        // key and rights unchanged.
        licences.Save(file);

        Assert.DoesNotContain("astro@example.org", File.ReadAllText(file));
        LicenceFile loaded = LicenceFile.Load(file);
        Assert.Equal("astro@example.org", loaded.Licences[0].Email);
        Assert.Equal("KEY-1", loaded.Licences[0].Licence);
        Assert.Equal([BradaRaRights.AstroAll], loaded.Licences[0].Rights);
        // Encrypting an empty string gives an empty string.
        Assert.Equal("", LicenceFile.Encrypt(""));
    }

    [Fact]
    public void GlobalMapsSkipOnlyThePrintVariants()
    {
        // A maps folder whose path holds an underscore
        string maps = Directory.CreateDirectory(Path.Combine(_dir, "Cartes_GAG")).FullName;
        File.WriteAllText(Path.Combine(maps, "Ori.jpg"), "");
        File.WriteAllText(Path.Combine(maps, "Ori_Print.jpg"), "");

        // Only the _Print variant is left out, even though the folder name also holds an
        // underscore, so the skip must look at the file name and not the whole path. GetData gives
        // each item's full path.
        var global = new BradaRa.Client.DataModels.MapGagCategoryDataModel(maps, "Cartes globales");
        Assert.Equal([Path.Combine(maps, "Ori.jpg")], global.Items.Select(i => i.GetData()));
    }
}
