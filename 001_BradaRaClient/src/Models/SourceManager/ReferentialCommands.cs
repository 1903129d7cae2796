/*
 * Runs queries against the referential database held by a DatabaseEngine and maps the result rows
 * to DataRef objects. Each public method loads its SQL text from an embedded resource through
 * GetSQL. When it has an argument, it inserts it with the engine's FormatSQL. It then opens a
 * reader and returns a TOTAL count, a single object or a list. Count methods return 0 and single
 * lookups return null when the query yields no row. The engine is supplied by the caller, and
 * Dispose only drops references, so the engine must stay open while these methods are in use.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using BradaRa.Common;
using BradaRa.Common.ReferentialData;
using BradaRa.Client.Models.ReferentialManager;

#endregion

namespace BradaRa.Client.Models.SourceManager;

public sealed class ReferentialCommands : IDisposable
{
    /// <summary>
    /// Assembly that carries the embedded .sql resources, captured once in the constructor for
    /// GetSQL to read from.
    /// </summary>
    private Assembly _assembly;
    private DatabaseEngine _engine;

    public ReferentialCommands(DatabaseEngine engine)
    {
        // The engine is neither opened nor disposed here; ReferentialEngine opens it before
        // passing it in and disposes it after disposing this object.
        _engine = engine;
        _assembly = Assembly.GetExecutingAssembly();
    }

    public void Dispose()
    {
        // Only clears references; any query method called afterwards would fail on the null engine
        // or assembly.
        _engine = null;
        _assembly = null;
    }

    #region Public methods

    #region Catalogs

    /// <summary>
    /// Reads the TOTAL column of the first row through FromDbLong and falls back to 0 when the
    /// query returns no row; every other Count method follows the same pattern with its own SQL
    /// resource.
    /// </summary>
    public long CatalogCount()
    {
        string sqlText = GetSQL("CatalogCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    /// <summary>
    /// Builds a new list on each call, with one DataRefCatalog per row in the order the SQL returns
    /// them; an empty result gives an empty list, never null.
    /// </summary>
    public List<DataRefCatalog> CatalogList()
    {
        List<DataRefCatalog> list = new List<DataRefCatalog>();
        string sqlText = GetSQL("CatalogList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefCatalog catalog = new DataRefCatalog();
                catalog.Initialize(reader);
                list.Add(catalog);
            }
        }

        return list;
    }
    #endregion

    #region Constellations

    public long ConstellationCount()
    {
        string sqlText = GetSQL("ConstellationCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    public List<DataRefConstellation> ConstellationList()
    {
        List<DataRefConstellation> list = new List<DataRefConstellation>();
        string sqlText = GetSQL("ConstellationList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefConstellation constellation = new DataRefConstellation();
                // All three Initialize flags are true here and in ConstellationSelect, so list
                // entries and single lookups are filled the same way.
                constellation.Initialize(reader, true, true, true);
                list.Add(constellation);
            }
        }

        return list;
    }

    public DataRefConstellation ConstellationSelect(string code)
    {
        string sqlText = GetSQL("ConstellationSelect");
        // The code is placed into the SQL text by FormatSQL before execution; only the first row
        // read is returned, and null when nothing matches.
        sqlText = _engine.FormatSQL(sqlText, code);

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                DataRefConstellation constellation = new DataRefConstellation();
                constellation.Initialize(reader, true, true, true);
                return constellation;
            }
        }

        return null;
    }

    #endregion

    #region Parameters

    /// <summary>
    /// Returns the PAR_VALUE of the first row matching the parameter name, or null when no row
    /// matches.
    /// </summary>
    public string GetParameter(string name)
    {
        string sqlText = GetSQL("GetParameter");
        sqlText = _engine.FormatSQL(sqlText, name);

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["PAR_VALUE"].FromDbString();
            }
        }

        return null;
    }

    #endregion

    #region System directory

    /// <summary>
    /// Resolves the name to a target ID with GetSystemName, loads that target with TargetDetail and
    /// builds a relative path from the catalog directory and target ID, with a Result or Light
    /// prefix; returns null when TargetDetail finds no target.
    /// </summary>
    public string GetSystemDirectory(string targetName, TargetDirectories type)
    {
        string systemName = GetSystemName(targetName);
        DataRefTarget target = TargetDetail(systemName);

        if (target == null)
        {
            return null;
        }

        // Example: catalog directory M and target ID 31 give M\31, which becomes Result\M\31 for
        // TargetDirectories.Result.
        string directory = target.Catalog.Directory + "\\" + target.ID;

        if (type == TargetDirectories.Result)
        {
            directory = "Result\\" + directory;
        }
        else
        {
            // Every TargetDirectories value other than Result takes this branch and gets the Light
            // prefix.
            directory = "Light\\" + directory;
        }

        return directory;
    }

    /// <summary>
    /// Same path building as the overload above, for a target that is already loaded; neither
    /// target nor target.Catalog is checked for null.
    /// </summary>
    public string GetSystemDirectory(DataRefTarget target, TargetDirectories type)
    {
        string directory = target.Catalog.Directory + "\\" + target.ID;

        if (type == TargetDirectories.Result)
        {
            directory = "Result\\" + directory;
        }
        else
        {
            directory = "Light\\" + directory;
        }

        return directory;
    }

    public string GetSystemName(string name)
    {
        // Lower-cases the name before the lookup, skipping null or blank input so ToLower is never
        // called on null; such input is still passed on to the query unchanged.
        if (string.IsNullOrWhiteSpace(name) == false)
        {
            name = name.ToLower();
        }

        string sqlText = GetSQL("GetSystemName");
        sqlText = _engine.FormatSQL(sqlText, name);

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                // The TAR_ID returned here is the key that GetSystemDirectory passes to
                // TargetDetail.
                return reader["TAR_ID"].FromDbString();
            }
        }

        return null;
    }

    #endregion

    #region Quadrants

    public long QuadrantCount()
    {
        string sqlText = GetSQL("QuadrantCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    public List<DataRefQuadrant> QuadrantList()
    {
        List<DataRefQuadrant> list = new List<DataRefQuadrant>();
        string sqlText = GetSQL("QuadrantList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefQuadrant quadrant = new DataRefQuadrant();
                quadrant.Initialize(reader);
                list.Add(quadrant);
            }
        }

        return list;
    }

    #endregion

    #region Season

    public long SeasonCount()
    {
        string sqlText = GetSQL("SeasonCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    public List<DataRefSeason> SeasonList()
    {
        List<DataRefSeason> list = new List<DataRefSeason>();
        string sqlText = GetSQL("SeasonList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefSeason season = new DataRefSeason();
                season.Initialize(reader);
                list.Add(season);
            }
        }

        return list;
    }

    #endregion

    #region Targets

    public long TargetCount()
    {
        string sqlText = GetSQL("TargetCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    public DataRefTarget TargetDetail(string name)
    {
        string sqlText = GetSQL("TargetDetail");
        sqlText = _engine.FormatSQL(sqlText, name);

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                DataRefTarget target = new DataRefTarget();
                // All six Initialize flags are true here. TargetList passes all false, and
                // TargetSearch and TargetSelect pass true only in the first and third positions.
                target.Initialize(reader, true, true, true, true, true, true);
                return target;
            }
        }

        return null;
    }

    public List<DataRefTarget> TargetList()
    {
        List<DataRefTarget> list = new List<DataRefTarget>();
        string sqlText = GetSQL("TargetList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefTarget target = new DataRefTarget();
                target.Initialize(reader, false, false, false, false, false, false);
                list.Add(target);
            }
        }

        return list;
    }

    public List<DataRefTarget> TargetSearch(string search)
    {
        // Lower-cases non-blank input, then wraps it in % on both sides, the wildcard form used by
        // SQL LIKE patterns; Abc becomes %abc%. A null search becomes %% because string
        // concatenation treats null as empty.
        if (string.IsNullOrWhiteSpace(search) == false)
        {
            search = search.ToLower();
        }

        search = "%" + search + "%";

        List<DataRefTarget> list = new List<DataRefTarget>();
        string sqlText = GetSQL("TargetSearch");
        sqlText = _engine.FormatSQL(sqlText, search);

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefTarget target = new DataRefTarget();
                target.Initialize(reader, true, false, true, false, false, false);
                list.Add(target);
            }
        }

        return list;
    }

    /// <summary>
    /// Returns the first matching row, filled with the same flags as TargetSearch, or null when no
    /// row matches.
    /// </summary>
    public DataRefTarget TargetSelect(string name)
    {
        string sqlText = GetSQL("TargetSelect");
        sqlText = _engine.FormatSQL(sqlText, name);

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                DataRefTarget target = new DataRefTarget();
                target.Initialize(reader, true, false, true, false, false, false);
                return target;
            }
        }

        return null;
    }

    #endregion

    #region Target types

    public long TypeCount()
    {
        string sqlText = GetSQL("TypeCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    public List<DataRefType> TypeList()
    {
        List<DataRefType> list = new List<DataRefType>();
        string sqlText = GetSQL("TypeList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefType targetType = new DataRefType();
                targetType.Initialize(reader);
                list.Add(targetType);
            }
        }

        return list;
    }
    #endregion

    #region Zones

    public long ZoneCount()
    {
        string sqlText = GetSQL("ZoneCount");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            if (reader.Read() == true)
            {
                return reader["TOTAL"].FromDbLong();
            }
        }

        return 0;
    }

    public List<DataRefZone> ZoneList()
    {
        List<DataRefZone> list = new List<DataRefZone>();
        string sqlText = GetSQL("ZoneList");

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                DataRefZone zone = new DataRefZone();
                zone.Initialize(reader);
                list.Add(zone);
            }
        }

        return list;
    }

    #endregion

    #endregion

    #region Private methods

    /// <summary>
    /// Reads the embedded resource BradaRa.Client.Assets.Database.Referential.&lt;name&gt;.sql as
    /// Latin-1 text on every call. The resource must exist, because for an unknown name
    /// GetManifestResourceStream returns null and the StreamReader constructor then throws
    /// ArgumentNullException.
    /// </summary>
    private string GetSQL(string name)
    {
        using (Stream stream = _assembly.GetManifestResourceStream("BradaRa.Client.Assets.Database.Referential." + name + ".sql"))
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
            {
                return reader.ReadToEnd();
            }
        }
    }
    #endregion
}
