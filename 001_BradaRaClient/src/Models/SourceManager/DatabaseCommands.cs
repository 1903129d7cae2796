#region

using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Text;
using BradaRa.Common;
using BradaRa.Common.ReferentialData;
using BradaRa.Common.SourceData;
using BradaRa.Client.Models.ReferentialManager;

#endregion

namespace BradaRa.Client.Models.SourceManager;

/// <summary>
/// Commands of the source database (Datas.db). The SQL texts are the embedded resources Assets/Database/Source/&lt;Name&gt;.sql.
/// </summary>
public sealed class DatabaseCommands : IDisposable
{
    private Assembly _assembly;
    private DatabaseEngine _engine;

    public DatabaseCommands(DatabaseEngine engine)
    {
        _engine = engine;
        _assembly = Assembly.GetExecutingAssembly();
    }

    public void Dispose()
    {
        _engine = null;
        _assembly = null;
    }

    #region Public methods

    #region Nights

    public List<DataNight> FindEmptyNight()
    {
        return ReadList<DataNight>("FindEmptyNight", (night, reader) => night.Initialize(reader));
    }

    public DataNight NightAdd(long? siteId, long? equipmentId, DateTime date, string title, string description)
    {
        return NightDetail(ExecuteInsert("NightAdd", siteId, equipmentId, date, title, description));
    }

    public long NightCountFilter(string targetName, DateTime? dateMin, DateTime? dateMax, long? siteId, long? equipmentId, long? catalogId, long? targetTypeId)
    {
        string sqlText = _engine.FormatSQL(GetSQL("NightCountFilter"), targetName, dateMin, dateMax, siteId, equipmentId, catalogId, targetTypeId);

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
    /// Deletes the night with its files and targets (the results stay, without night).
    /// </summary>
    public void NightDelete(long nightId)
    {
        Execute("NightDelete", nightId);
    }

    public DataNight NightDetail(long nightId)
    {
        return ReadOne<DataNight>("NightDetail", (night, reader) => night.Initialize(reader), nightId);
    }

    public DataNight NightDetailAll(long nightId)
    {
        return ReadOne<DataNight>("NightDetail", (night, reader) => night.Initialize(reader, true, true, true), nightId);
    }

    public List<DataNight> NightList()
    {
        return ReadList<DataNight>("NightList", (night, reader) => night.Initialize(reader));
    }

    /// <summary>
    /// Page (from 1) of the nights matching the filter, the last first.
    /// </summary>
    public List<DataNight> NightListPageFilter(long page, long pageSize, string targetName, DateTime? dateMin, DateTime? dateMax, long? siteId, long? equipmentId, long? catalogId, long? targetTypeId)
    {
        return ReadList<DataNight>("NightListPageFilter", (night, reader) => night.Initialize(reader, true, true, true),
            page, pageSize, targetName, dateMin, dateMax, siteId, equipmentId, catalogId, targetTypeId);
    }

    /// <summary>
    /// Moves to the destination night what its files do not carry (the results); the files are added again by the caller.
    /// </summary>
    public void NightMerge(long sourceId, long destinationId)
    {
        Execute("NightMerge", sourceId, destinationId);
    }

    /// <summary>
    /// Nights of the same day, site and equipment.
    /// </summary>
    public List<DataNight> NightSearch(DateTime date, long? siteId, long? equipmentId)
    {
        return ReadList<DataNight>("NightSearchSame", (night, reader) => night.Initialize(reader, true, true), date, siteId, equipmentId);
    }

    public List<DataNight> NightSearch(DateTime? dateMin, DateTime? dateMax, long? siteId, long? equipmentId, string title, string targetName)
    {
        return ReadList<DataNight>("NightSearch", (night, reader) => night.Initialize(reader, true, true), dateMin, dateMax, siteId, equipmentId, title, targetName);
    }

    public DataNightSummary NightsSummary()
    {
        return ReadOne<DataNightSummary>("NightsSummary", (summary, reader) => summary.Initialize(reader));
    }

    public List<DataNightTargetSummary> NightTargetListSummary(long nightId)
    {
        List<DataNightTargetSummary> list = ReadList<DataNightTargetSummary>("NightTargetListSummary", (target, reader) => target.Initialize(reader), nightId);

        foreach (DataNightTargetSummary target in list)
        {
            target.Poses = ReadList<DataNightTargetSummaryItem>("NightTargetListSummaryPoses", (pose, reader) => pose.Initialize(reader, true), nightId, target.ID);
        }

        return list;
    }

    public void NightUpdate(DataNight night)
    {
        Execute("NightUpdate", night.ID, night.Date, night.Title, night.Description, night.SiteID, night.EquipmentID);
    }

    #endregion

    #region Targets

    public List<DataTarget> FindEmptyTarget()
    {
        return ReadList<DataTarget>("FindEmptyTarget", (target, reader) => target.Initialize(reader, true));
    }

    public DataTarget TargetAdd(long nightId, string name)
    {
        return TargetDetail(ExecuteInsert("TargetAdd", nightId, name));
    }

    /// <summary>
    /// Deletes the target with its files.
    /// </summary>
    public void TargetDelete(long targetId)
    {
        Execute("TargetDelete", targetId);
    }

    public DataTarget TargetDetail(long targetId)
    {
        return ReadOne<DataTarget>("TargetSelect", (target, reader) => target.Initialize(reader), targetId, null, null);
    }

    public DataTarget TargetDetailAll(long targetId)
    {
        return ReadOne<DataTarget>("TargetSelect", (target, reader) => target.Initialize(reader, true, true, true), targetId, null, null);
    }

    public DataTarget TargetDetailAllByNightName(long nightId, string name)
    {
        return ReadOne<DataTarget>("TargetSelect", (target, reader) => target.Initialize(reader, true, true, true), null, nightId, name);
    }

    public DataTarget TargetDetailByNightName(long nightId, string name)
    {
        return ReadOne<DataTarget>("TargetSelect", (target, reader) => target.Initialize(reader), null, nightId, name);
    }

    public List<DataTarget> TargetListByNight(long nightId)
    {
        return ReadList<DataTarget>("TargetSelect", (target, reader) => target.Initialize(reader), null, nightId, null);
    }

    #endregion

    #region Files

    public DataFileBias FileBiasAdd(long nightId, string file)
    {
        return new DataFileBias() { ID = ExecuteInsert("FileBiasAdd", nightId, file), NightID = nightId, File = file };
    }

    public void FileBiasDelete(long id)
    {
        Execute("FileBiasDelete", id);
    }

    public DataFileBias FileBiasDetailAllByFile(string file, long? nightId)
    {
        return ReadOne<DataFileBias>("FileBiasSelect", (bias, reader) => bias.Initialize(reader, true, true, true), file, nightId);
    }

    public DataFileBias FileBiasDetailByFile(string file, long? nightId = null)
    {
        return ReadOne<DataFileBias>("FileBiasSelect", (bias, reader) => bias.Initialize(reader), file, nightId);
    }

    public List<DataFileBias> FileBiasListAllByNight(long nightId)
    {
        return ReadList<DataFileBias>("FileBiasSelect", (bias, reader) => bias.Initialize(reader, true, true, true), null, nightId);
    }

    public DataFileDark FileDarkAdd(long nightId, string file, long? time)
    {
        return new DataFileDark() { ID = ExecuteInsert("FileDarkAdd", nightId, file, time), NightID = nightId, File = file, Time = time };
    }

    public void FileDarkDelete(long id)
    {
        Execute("FileDarkDelete", id);
    }

    public DataFileDark FileDarkDetailAllByFile(string file, long? nightId)
    {
        return ReadOne<DataFileDark>("FileDarkSelect", (dark, reader) => dark.Initialize(reader, true, true, true), file, nightId);
    }

    public DataFileDark FileDarkDetailByFile(string file, long? nightId = null)
    {
        return ReadOne<DataFileDark>("FileDarkSelect", (dark, reader) => dark.Initialize(reader), file, nightId);
    }

    public List<DataFileDark> FileDarkListAllByNight(long nightId)
    {
        return ReadList<DataFileDark>("FileDarkSelect", (dark, reader) => dark.Initialize(reader, true, true, true), null, nightId);
    }

    public void FileDarkUpdate(DataFileDark dark)
    {
        Execute("FileDarkUpdate", dark.ID, dark.File, dark.Time, dark.NightID);
    }

    public DataFileFlat FileFlatAdd(long nightId, string file, string filterCode, string binning)
    {
        return new DataFileFlat() { ID = ExecuteInsert("FileFlatAdd", nightId, file, filterCode, binning), NightID = nightId, File = file, FilterID = filterCode, Binning = binning };
    }

    public void FileFlatDelete(long id)
    {
        Execute("FileFlatDelete", id);
    }

    public DataFileFlat FileFlatDetailAllByFile(string file, long? nightId)
    {
        return ReadOne<DataFileFlat>("FileFlatSelect", (flat, reader) => flat.Initialize(reader, true, true, true, true), file, nightId);
    }

    public DataFileFlat FileFlatDetailByFile(string file, long? nightId = null)
    {
        return ReadOne<DataFileFlat>("FileFlatSelect", (flat, reader) => flat.Initialize(reader), file, nightId);
    }

    public List<DataFileFlat> FileFlatListAllByNight(long nightId)
    {
        return ReadList<DataFileFlat>("FileFlatSelect", (flat, reader) => flat.Initialize(reader, true, true, true, true), null, nightId);
    }

    public void FileFlatUpdate(DataFileFlat flat)
    {
        Execute("FileFlatUpdate", flat.ID, flat.File, flat.FilterID, flat.Binning, flat.NightID);
    }

    public DataFileLight FileLightAdd(long targetId, string filterCode, string file, long? time, string binning, long? temperature, long? iso, long? gain, bool ignore, long? stack, bool stacked)
    {
        return new DataFileLight()
        {
            ID = ExecuteInsert("FileLightAdd", targetId, filterCode, file, time, binning, temperature, iso, gain, ignore, stack, stacked),
            TargetID = targetId, FilterID = filterCode, File = file, Time = time, Binning = binning, Temperature = temperature, ISO = iso, Gain = gain,
            Ignore = ignore, Stack = stack, Stacked = stacked,
        };
    }

    public void FileLightDelete(long id)
    {
        Execute("FileLightDelete", id);
    }

    public DataFileLight FileLightDetailAllByFile(string file, long? nightId, long? targetId)
    {
        return ReadOne<DataFileLight>("FileLightSelect", (light, reader) => light.Initialize(reader, true, true, true, true, true), file, nightId, targetId);
    }

    public DataFileLight FileLightDetailByFile(string file, long? nightId = null, long? targetId = null)
    {
        return ReadOne<DataFileLight>("FileLightSelect", (light, reader) => light.Initialize(reader), file, nightId, targetId);
    }

    public List<DataFileLight> FileLightListAllByNight(long nightId)
    {
        return ReadList<DataFileLight>("FileLightSelect", (light, reader) => light.Initialize(reader, true, true, true, true, true), null, nightId, null);
    }

    public List<DataFileLight> FileLightListByTarget(long targetId)
    {
        return ReadList<DataFileLight>("FileLightSelect", (light, reader) => light.Initialize(reader, true, true, true, true, true), null, null, targetId);
    }

    public void FileLightUpdate(DataFileLight light)
    {
        Execute("FileLightUpdate", light.ID, light.TargetID, light.FilterID, light.File, light.Time, light.Binning, light.Temperature, light.ISO, light.Gain,
            light.Ignore, light.Stack, light.Stacked);
    }

    public DataFileMosaic FileMosaicAdd(long targetId, string filterCode, string file, long posX, long posY, long? time, string binning, long? temperature, long? iso, long? gain, bool ignore)
    {
        return new DataFileMosaic()
        {
            ID = ExecuteInsert("FileMosaicAdd", targetId, filterCode, file, posX, posY, time, binning, temperature, iso, gain, ignore),
            TargetID = targetId, FilterID = filterCode, File = file, PosX = posX, PosY = posY, Time = time, Binning = binning, Temperature = temperature,
            ISO = iso, Gain = gain, Ignore = ignore,
        };
    }

    public void FileMosaicDelete(long id)
    {
        Execute("FileMosaicDelete", id);
    }

    public DataFileMosaic FileMosaicDetailAllByFile(string file, long? nightId, long? targetId)
    {
        return ReadOne<DataFileMosaic>("FileMosaicSelect", (mosaic, reader) => mosaic.Initialize(reader, true, true, true, true, true), file, nightId, targetId);
    }

    public DataFileMosaic FileMosaicDetailByFile(string file, long? nightId = null, long? targetId = null)
    {
        return ReadOne<DataFileMosaic>("FileMosaicSelect", (mosaic, reader) => mosaic.Initialize(reader), file, nightId, targetId);
    }

    public List<DataFileMosaic> FileMosaicListAllByNight(long nightId)
    {
        return ReadList<DataFileMosaic>("FileMosaicSelect", (mosaic, reader) => mosaic.Initialize(reader, true, true, true, true, true), null, nightId, null);
    }

    public List<DataFileMosaic> FileMosaicListByTarget(long targetId)
    {
        return ReadList<DataFileMosaic>("FileMosaicSelect", (mosaic, reader) => mosaic.Initialize(reader, true, true, true, true, true), null, null, targetId);
    }

    public void FileMosaicUpdate(DataFileMosaic mosaic)
    {
        Execute("FileMosaicUpdate", mosaic.ID, mosaic.TargetID, mosaic.FilterID, mosaic.File, mosaic.PosX, mosaic.PosY, mosaic.Time, mosaic.Binning,
            mosaic.Temperature, mosaic.ISO, mosaic.Gain, mosaic.Ignore);
    }

    public DataFileVideo FileVideoAdd(long targetId, string file, long? time, bool ignore)
    {
        return new DataFileVideo() { ID = ExecuteInsert("FileVideoAdd", targetId, file, time, ignore), TargetID = targetId, File = file, Time = time, Ignore = ignore };
    }

    public void FileVideoDelete(long id)
    {
        Execute("FileVideoDelete", id);
    }

    public DataFileVideo FileVideoDetailAllByFile(string file, long? nightId, long? targetId)
    {
        return ReadOne<DataFileVideo>("FileVideoSelect", (video, reader) => video.Initialize(reader, true, true, true, true), file, nightId, targetId);
    }

    public DataFileVideo FileVideoDetailByFile(string file, long? nightId = null, long? targetId = null)
    {
        return ReadOne<DataFileVideo>("FileVideoSelect", (video, reader) => video.Initialize(reader), file, nightId, targetId);
    }

    public List<DataFileVideo> FileVideoListAllByNight(long nightId)
    {
        return ReadList<DataFileVideo>("FileVideoSelect", (video, reader) => video.Initialize(reader, true, true, true, true), null, nightId, null);
    }

    public List<DataFileVideo> FileVideoListByTarget(long targetId)
    {
        return ReadList<DataFileVideo>("FileVideoSelect", (video, reader) => video.Initialize(reader, true, true, true, true), null, null, targetId);
    }

    public void FileVideoUpdate(DataFileVideo video)
    {
        Execute("FileVideoUpdate", video.ID, video.TargetID, video.File, video.Time, video.Ignore);
    }

    public DataGlobalBias GlobalBiasAdd(long equipmentId, string file)
    {
        return new DataGlobalBias() { ID = ExecuteInsert("GlobalBiasAdd", equipmentId, file), EquipmentID = equipmentId, File = file };
    }

    public void GlobalBiasDelete(long id)
    {
        Execute("GlobalBiasDelete", id);
    }

    public DataGlobalBias GlobalBiasDetailAllByFile(string file)
    {
        return ReadOne<DataGlobalBias>("GlobalBiasDetailByFile", (bias, reader) => bias.Initialize(reader, true), file);
    }

    public DataGlobalBias GlobalBiasDetailByFile(string file)
    {
        return ReadOne<DataGlobalBias>("GlobalBiasDetailByFile", (bias, reader) => bias.Initialize(reader), file);
    }

    public void GlobalBiasUpdate(DataGlobalBias bias)
    {
        Execute("GlobalBiasUpdate", bias.ID, bias.File, bias.EquipmentID);
    }

    public DataGlobalDark GlobalDarkAdd(long equipmentId, string file, long? time)
    {
        return new DataGlobalDark() { ID = ExecuteInsert("GlobalDarkAdd", equipmentId, file, time), EquipmentID = equipmentId, File = file, Time = time };
    }

    public void GlobalDarkDelete(long id)
    {
        Execute("GlobalDarkDelete", id);
    }

    public DataGlobalDark GlobalDarkDetailAllByFile(string file)
    {
        return ReadOne<DataGlobalDark>("GlobalDarkDetailByFile", (dark, reader) => dark.Initialize(reader, true), file);
    }

    public DataGlobalDark GlobalDarkDetailByFile(string file)
    {
        return ReadOne<DataGlobalDark>("GlobalDarkDetailByFile", (dark, reader) => dark.Initialize(reader), file);
    }

    public void GlobalDarkUpdate(DataGlobalDark dark)
    {
        Execute("GlobalDarkUpdate", dark.ID, dark.File, dark.Time, dark.EquipmentID);
    }

    #endregion

    #region System directory

    /// <summary>
    /// Directory of a target (Light\&lt;catalogue&gt;\&lt;name&gt; or Result\...), from the referential copy; null for an unknown target.
    /// </summary>
    public string GetSystemDirectory(string targetName, TargetDirectories type)
    {
        DataRefCatalog catalog = ReadOne<DataRefCatalog>("GetSystemCatalog", (item, reader) => item.Initialize(reader), targetName);

        if (catalog == null)
        {
            return null;
        }

        return GetSystemDirectory(catalog.Directory, targetName, type);
    }

    public string GetSystemDirectory(DataRefTarget target, TargetDirectories type)
    {
        return GetSystemDirectory(target.Catalog.Directory, target.ID, type);
    }

    private static string GetSystemDirectory(string catalogDirectory, string targetName, TargetDirectories type)
    {
        string directory = catalogDirectory + "\\" + targetName;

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

    #endregion

    #region Commands (nights, targets, files)

    private void Execute(string name, params object[] values)
    {
        _engine.Execute(_engine.FormatSQL(GetSQL(name), values));
    }

    private long ExecuteInsert(string name, params object[] values)
    {
        return _engine.ExecuteInsert(_engine.FormatSQL(GetSQL(name), values));
    }

    private T ReadOne<T>(string name, Action<T, SQLiteDataReader> initialize, params object[] values) where T : class, new()
    {
        using (SQLiteDataReader reader = _engine.GetReader(_engine.FormatSQL(GetSQL(name), values)))
        {
            if (reader.Read() == true)
            {
                T item = new T();
                initialize(item, reader);
                return item;
            }
        }

        return null;
    }

    private List<T> ReadList<T>(string name, Action<T, SQLiteDataReader> initialize, params object[] values) where T : new()
    {
        List<T> list = new List<T>();

        using (SQLiteDataReader reader = _engine.GetReader(_engine.FormatSQL(GetSQL(name), values)))
        {
            while (reader.Read() == true)
            {
                T item = new T();
                initialize(item, reader);
                list.Add(item);
            }
        }

        return list;
    }

    #endregion

    // ----- Part 2 -----

    #region Equipments

    #endregion

    #region Filters

    #endregion

    #region Sites

    #endregion

    #region Results

    #endregion

    #region Parameters

    #endregion

    #region Referential

    #endregion

    #region Diagnostics

    #endregion

    #endregion

    #region Private methods

    private string GetSQL(string name)
    {
        using (Stream stream = _assembly.GetManifestResourceStream("BradaRa.Client.Assets.Database.Source." + name + ".sql"))
        {
            using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
            {
                return reader.ReadToEnd();
            }
        }
    }

    #endregion
}
