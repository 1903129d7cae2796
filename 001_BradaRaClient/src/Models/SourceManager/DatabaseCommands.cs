/*
 * Runs the source database queries through a DatabaseEngine, using SQL texts that are loaded by
 * name from embedded resources. A public method names its script, and GetSQL passes any arguments
 * to the engine's FormatSQL. The engine then executes the text, inserts a row and returns its new
 * ID, or hands a reader to ReadList, which builds one object per row. Detail lookups keep the
 * first row or null, and counts keep the TOTAL column or 0. Dispose drops the engine and assembly
 * references, so no method may be called afterwards.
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
using BradaRa.Common.SourceData;
using BradaRa.Client.Models.ReferentialManager;

#endregion

namespace BradaRa.Client.Models.SourceManager;

/// <summary>
/// Commands of the source database (Datas.db). The SQL texts are the embedded resources Assets/Database/Source/&lt;Name&gt;.sql.
/// </summary>
public sealed class DatabaseCommands : IDisposable
{
    /// <summary>
    /// This assembly holds the .sql resources. GetSQL opens and reads a script from it on every
    /// call, and nothing is cached.
    /// </summary>
    private Assembly _assembly;
    /// <summary>
    /// Every command runs through this engine. Dispose only drops the reference and does not
    /// dispose the engine itself.
    /// </summary>
    private DatabaseEngine _engine;

    public DatabaseCommands(DatabaseEngine engine)
    {
        _engine = engine;
        _assembly = Assembly.GetExecutingAssembly();
    }

    public void Dispose()
    {
        // After this point, any method throws a NullReferenceException as soon as it reaches
        // _assembly or _engine.
        _engine = null;
        _assembly = null;
    }

    #region Public methods

    #region Nights

    public List<DataNight> FindEmptyNight()
    {
        return ReadList<DataNight>(GetSQL("FindEmptyNight"), (night, reader) => night.Initialize(reader));
    }

    public DataNight NightAdd(long? siteId, long? equipmentId, DateTime date, string title, string description)
    {
        // ExecuteInsert returns the new ID, and the night is read back through NightDetail, so the
        // caller gets the row as that script reads it rather than the raw arguments.
        return NightDetail(_engine.ExecuteInsert(GetSQL("NightAdd", siteId, equipmentId, date, title, description)));
    }

    public long NightCountFilter(string targetName, DateTime? dateMin, DateTime? dateMax, long? siteId, long? equipmentId, long? catalogId, long? targetTypeId)
    {
        // ReadTotal gives 0 when the script returns no row.
        return ReadTotal(GetSQL("NightCountFilter", targetName, dateMin, dateMax, siteId, equipmentId, catalogId, targetTypeId));
    }

    /// <summary>
    /// Deletes the night with its files and targets (the results stay, without night).
    /// </summary>
    public void NightDelete(long nightId)
    {
        _engine.Execute(GetSQL("NightDelete", nightId));
    }

    public DataNight NightDetail(long nightId)
    {
        // FirstOrDefault gives null for an unknown ID. NightDetailAll uses the same script and
        // differs only by the flags it passes to Initialize.
        return ReadList<DataNight>(GetSQL("NightDetail", nightId), (night, reader) => night.Initialize(reader)).FirstOrDefault();
    }

    public DataNight NightDetailAll(long nightId)
    {
        return ReadList<DataNight>(GetSQL("NightDetail", nightId), (night, reader) => night.Initialize(reader, true, true, true)).FirstOrDefault();
    }

    public List<DataNight> NightList()
    {
        return ReadList<DataNight>(GetSQL("NightList"), (night, reader) => night.Initialize(reader));
    }

    /// <summary>
    /// Page (from 1) of the nights matching the filter, the last first.
    /// </summary>
    public List<DataNight> NightListPageFilter(long page, long pageSize, string targetName, DateTime? dateMin, DateTime? dateMax, long? siteId, long? equipmentId, long? catalogId, long? targetTypeId)
    {
        string sqlText = GetSQL("NightListPageFilter", page, pageSize, targetName, dateMin, dateMax, siteId, equipmentId, catalogId, targetTypeId);
        // Unlike NightList, each night of the page is initialized with the same three true flags
        // as NightDetailAll.
        return ReadList<DataNight>(sqlText, (night, reader) => night.Initialize(reader, true, true, true));
    }

    /// <summary>
    /// Moves to the destination night what its files do not carry (the results); the files are added again by the caller.
    /// </summary>
    public void NightMerge(long sourceId, long destinationId)
    {
        _engine.Execute(GetSQL("NightMerge", sourceId, destinationId));
    }

    /// <summary>
    /// Nights of the same day, site and equipment.
    /// </summary>
    public List<DataNight> NightSearch(DateTime date, long? siteId, long? equipmentId)
    {
        // The same-day lookup uses the NightSearchSame script. Both NightSearch overloads
        // initialize with two flags, one fewer than NightDetailAll.
        return ReadList<DataNight>(GetSQL("NightSearchSame", date, siteId, equipmentId), (night, reader) => night.Initialize(reader, true, true));
    }

    public List<DataNight> NightSearch(DateTime? dateMin, DateTime? dateMax, long? siteId, long? equipmentId, string title, string targetName)
    {
        // The date range, site, equipment, title and target name go to the NightSearch script in
        // this order, which must stay the order the script expects.
        return ReadList<DataNight>(GetSQL("NightSearch", dateMin, dateMax, siteId, equipmentId, title, targetName), (night, reader) => night.Initialize(reader, true, true));
    }

    public DataNightSummary NightsSummary()
    {
        // Only the first row is kept, and the result is null when the script returns none.
        return ReadList<DataNightSummary>(GetSQL("NightsSummary"), (summary, reader) => summary.Initialize(reader)).FirstOrDefault();
    }

    public List<DataNightTargetSummary> NightTargetListSummary(long nightId)
    {
        // The targets are read first, and then one extra query per target fills its Poses, so the
        // number of queries grows with the number of targets in the night.
        List<DataNightTargetSummary> list = ReadList<DataNightTargetSummary>(GetSQL("NightTargetListSummary", nightId), (target, reader) => target.Initialize(reader));

        foreach (DataNightTargetSummary target in list)
        {
            // This nested query is safe because ReadList has already disposed the first reader
            // before returning the list that is being walked.
            target.Poses = ReadList<DataNightTargetSummaryItem>(GetSQL("NightTargetListSummaryPoses", nightId, target.ID), (pose, reader) => pose.Initialize(reader, true));
        }

        return list;
    }

    public void NightUpdate(DataNight night)
    {
        // The values must follow the order the NightUpdate script expects. That order differs from
        // NightAdd: the ID comes first, and the site and equipment come last.
        _engine.Execute(GetSQL("NightUpdate", night.ID, night.Date, night.Title, night.Description, night.SiteID, night.EquipmentID));
    }

    #endregion

    #region Targets

    public List<DataTarget> FindEmptyTarget()
    {
        return ReadList<DataTarget>(GetSQL("FindEmptyTarget"), (target, reader) => target.Initialize(reader, true));
    }

    public DataTarget TargetAdd(long nightId, string name)
    {
        // The target is read back through TargetDetail, as NightAdd does with its night.
        return TargetDetail(_engine.ExecuteInsert(GetSQL("TargetAdd", nightId, name)));
    }

    /// <summary>
    /// Deletes the target with its files.
    /// </summary>
    public void TargetDelete(long targetId)
    {
        _engine.Execute(GetSQL("TargetDelete", targetId));
    }

    public DataTarget TargetDetail(long targetId)
    {
        // Every target lookup uses TargetSelect, which takes the target ID, the night ID and the
        // name in that order; the criteria a lookup does not use are passed as null.
        return ReadList<DataTarget>(GetSQL("TargetSelect", targetId, null, null), (target, reader) => target.Initialize(reader)).FirstOrDefault();
    }

    public DataTarget TargetDetailAll(long targetId)
    {
        // This returns the same row as TargetDetail; only the three true Initialize flags differ,
        // as with NightDetailAll.
        return ReadList<DataTarget>(GetSQL("TargetSelect", targetId, null, null), (target, reader) => target.Initialize(reader, true, true, true)).FirstOrDefault();
    }

    public DataTarget TargetDetailAllByNightName(long nightId, string name)
    {
        // When several rows match the night and the name, only the first one read is returned.
        return ReadList<DataTarget>(GetSQL("TargetSelect", null, nightId, name), (target, reader) => target.Initialize(reader, true, true, true)).FirstOrDefault();
    }

    public DataTarget TargetDetailByNightName(long nightId, string name)
    {
        return ReadList<DataTarget>(GetSQL("TargetSelect", null, nightId, name), (target, reader) => target.Initialize(reader)).FirstOrDefault();
    }

    public List<DataTarget> TargetListByNight(long nightId)
    {
        // This is the only TargetSelect call that returns every row; only the night ID is given.
        return ReadList<DataTarget>(GetSQL("TargetSelect", null, nightId, null), (target, reader) => target.Initialize(reader));
    }

    #endregion

    #region Files

    public DataFileBias FileBiasAdd(long nightId, string file)
    {
        // Like every file and global Add here, the object is built from the arguments and the new
        // ID without reading the row back, unlike NightAdd. Anything the database fills in on its
        // own is not in it.
        long id = _engine.ExecuteInsert(GetSQL("FileBiasAdd", nightId, file));
        return new DataFileBias() { ID = id, NightID = nightId, File = file };
    }

    public void FileBiasDelete(long id)
    {
        _engine.Execute(GetSQL("FileBiasDelete", id));
    }

    public DataFileBias FileBiasDetailAllByFile(string file, long? nightId)
    {
        // The file Select scripts take the file name first, then the night, and for lights,
        // mosaics and videos also the target. The list methods pass null for the file.
        return ReadList<DataFileBias>(GetSQL("FileBiasSelect", file, nightId), (bias, reader) => bias.Initialize(reader, true, true, true)).FirstOrDefault();
    }

    public DataFileBias FileBiasDetailByFile(string file, long? nightId = null)
    {
        return ReadList<DataFileBias>(GetSQL("FileBiasSelect", file, nightId), (bias, reader) => bias.Initialize(reader)).FirstOrDefault();
    }

    public List<DataFileBias> FileBiasListAllByNight(long nightId)
    {
        // This lists all the biases of a night: the file criterion is null, and each row is read
        // with the three-flag Initialize.
        return ReadList<DataFileBias>(GetSQL("FileBiasSelect", null, nightId), (bias, reader) => bias.Initialize(reader, true, true, true));
    }

    public DataFileDark FileDarkAdd(long nightId, string file, long? time)
    {
        long id = _engine.ExecuteInsert(GetSQL("FileDarkAdd", nightId, file, time));
        return new DataFileDark() { ID = id, NightID = nightId, File = file, Time = time };
    }

    public void FileDarkDelete(long id)
    {
        _engine.Execute(GetSQL("FileDarkDelete", id));
    }

    public DataFileDark FileDarkDetailAllByFile(string file, long? nightId)
    {
        return ReadList<DataFileDark>(GetSQL("FileDarkSelect", file, nightId), (dark, reader) => dark.Initialize(reader, true, true, true)).FirstOrDefault();
    }

    public DataFileDark FileDarkDetailByFile(string file, long? nightId = null)
    {
        return ReadList<DataFileDark>(GetSQL("FileDarkSelect", file, nightId), (dark, reader) => dark.Initialize(reader)).FirstOrDefault();
    }

    public List<DataFileDark> FileDarkListAllByNight(long nightId)
    {
        return ReadList<DataFileDark>(GetSQL("FileDarkSelect", null, nightId), (dark, reader) => dark.Initialize(reader, true, true, true));
    }

    public void FileDarkUpdate(DataFileDark dark)
    {
        // The ID comes first and the night last, in the order the FileDarkUpdate script expects;
        // FileFlatUpdate keeps the same layout.
        _engine.Execute(GetSQL("FileDarkUpdate", dark.ID, dark.File, dark.Time, dark.NightID));
    }

    public DataFileFlat FileFlatAdd(long nightId, string file, string filterCode, string binning)
    {
        long id = _engine.ExecuteInsert(GetSQL("FileFlatAdd", nightId, file, filterCode, binning));
        // The filter is referenced by its code string, which is stored in FilterID.
        return new DataFileFlat() { ID = id, NightID = nightId, File = file, FilterID = filterCode, Binning = binning };
    }

    public void FileFlatDelete(long id)
    {
        _engine.Execute(GetSQL("FileFlatDelete", id));
    }

    public DataFileFlat FileFlatDetailAllByFile(string file, long? nightId)
    {
        return ReadList<DataFileFlat>(GetSQL("FileFlatSelect", file, nightId), (flat, reader) => flat.Initialize(reader, true, true, true, true)).FirstOrDefault();
    }

    public DataFileFlat FileFlatDetailByFile(string file, long? nightId = null)
    {
        return ReadList<DataFileFlat>(GetSQL("FileFlatSelect", file, nightId), (flat, reader) => flat.Initialize(reader)).FirstOrDefault();
    }

    public List<DataFileFlat> FileFlatListAllByNight(long nightId)
    {
        return ReadList<DataFileFlat>(GetSQL("FileFlatSelect", null, nightId), (flat, reader) => flat.Initialize(reader, true, true, true, true));
    }

    public void FileFlatUpdate(DataFileFlat flat)
    {
        _engine.Execute(GetSQL("FileFlatUpdate", flat.ID, flat.File, flat.FilterID, flat.Binning, flat.NightID));
    }

    public DataFileLight FileLightAdd(long targetId, string filterCode, string file, long? time, string binning, long? temperature, long? iso, long? gain, bool ignore, long? stack, bool stacked)
    {
        // The stack and stacked values go to the database together with the ignore flag. A mosaic
        // has no stack values, and a video has no filter or binning.
        long id = _engine.ExecuteInsert(GetSQL("FileLightAdd", targetId, filterCode, file, time, binning, temperature, iso, gain, ignore, stack, stacked));
        return new DataFileLight()
        {
            ID = id,
            TargetID = targetId, FilterID = filterCode, File = file, Time = time, Binning = binning, Temperature = temperature, ISO = iso, Gain = gain,
            Ignore = ignore, Stack = stack, Stacked = stacked,
        };
    }

    public void FileLightDelete(long id)
    {
        _engine.Execute(GetSQL("FileLightDelete", id));
    }

    public DataFileLight FileLightDetailAllByFile(string file, long? nightId, long? targetId)
    {
        return ReadList<DataFileLight>(GetSQL("FileLightSelect", file, nightId, targetId), (light, reader) => light.Initialize(reader, true, true, true, true, true)).FirstOrDefault();
    }

    public DataFileLight FileLightDetailByFile(string file, long? nightId = null, long? targetId = null)
    {
        return ReadList<DataFileLight>(GetSQL("FileLightSelect", file, nightId, targetId), (light, reader) => light.Initialize(reader)).FirstOrDefault();
    }

    public List<DataFileLight> FileLightListAllByNight(long nightId)
    {
        // A night's lights are reached through the night ID alone, and the target criterion stays
        // null.
        return ReadList<DataFileLight>(GetSQL("FileLightSelect", null, nightId, null), (light, reader) => light.Initialize(reader, true, true, true, true, true));
    }

    public List<DataFileLight> FileLightListByTarget(long targetId)
    {
        // The lists by target use the same Select script, with the file and the night passed as
        // null.
        return ReadList<DataFileLight>(GetSQL("FileLightSelect", null, null, targetId), (light, reader) => light.Initialize(reader, true, true, true, true, true));
    }

    public void FileLightUpdate(DataFileLight light)
    {
        // The values keep the order of FileLightAdd, with the ID placed first.
        _engine.Execute(GetSQL("FileLightUpdate", light.ID, light.TargetID, light.FilterID, light.File, light.Time, light.Binning, light.Temperature, light.ISO, light.Gain,
            light.Ignore, light.Stack, light.Stacked));
    }

    public DataFileMosaic FileMosaicAdd(long targetId, string filterCode, string file, long posX, long posY, long? time, string binning, long? temperature, long? iso, long? gain, bool ignore)
    {
        // posX and posY cannot be null, unlike the time, temperature, ISO and gain.
        long id = _engine.ExecuteInsert(GetSQL("FileMosaicAdd", targetId, filterCode, file, posX, posY, time, binning, temperature, iso, gain, ignore));
        return new DataFileMosaic()
        {
            ID = id,
            TargetID = targetId, FilterID = filterCode, File = file, PosX = posX, PosY = posY, Time = time, Binning = binning, Temperature = temperature,
            ISO = iso, Gain = gain, Ignore = ignore,
        };
    }

    public void FileMosaicDelete(long id)
    {
        _engine.Execute(GetSQL("FileMosaicDelete", id));
    }

    public DataFileMosaic FileMosaicDetailAllByFile(string file, long? nightId, long? targetId)
    {
        return ReadList<DataFileMosaic>(GetSQL("FileMosaicSelect", file, nightId, targetId), (mosaic, reader) => mosaic.Initialize(reader, true, true, true, true, true)).FirstOrDefault();
    }

    public DataFileMosaic FileMosaicDetailByFile(string file, long? nightId = null, long? targetId = null)
    {
        return ReadList<DataFileMosaic>(GetSQL("FileMosaicSelect", file, nightId, targetId), (mosaic, reader) => mosaic.Initialize(reader)).FirstOrDefault();
    }

    public List<DataFileMosaic> FileMosaicListAllByNight(long nightId)
    {
        return ReadList<DataFileMosaic>(GetSQL("FileMosaicSelect", null, nightId, null), (mosaic, reader) => mosaic.Initialize(reader, true, true, true, true, true));
    }

    public List<DataFileMosaic> FileMosaicListByTarget(long targetId)
    {
        return ReadList<DataFileMosaic>(GetSQL("FileMosaicSelect", null, null, targetId), (mosaic, reader) => mosaic.Initialize(reader, true, true, true, true, true));
    }

    public void FileMosaicUpdate(DataFileMosaic mosaic)
    {
        // The values keep the order of FileMosaicAdd, with the ID placed first.
        _engine.Execute(GetSQL("FileMosaicUpdate", mosaic.ID, mosaic.TargetID, mosaic.FilterID, mosaic.File, mosaic.PosX, mosaic.PosY, mosaic.Time, mosaic.Binning,
            mosaic.Temperature, mosaic.ISO, mosaic.Gain, mosaic.Ignore));
    }

    public DataFileVideo FileVideoAdd(long targetId, string file, long? time, bool ignore)
    {
        long id = _engine.ExecuteInsert(GetSQL("FileVideoAdd", targetId, file, time, ignore));
        return new DataFileVideo() { ID = id, TargetID = targetId, File = file, Time = time, Ignore = ignore };
    }

    public void FileVideoDelete(long id)
    {
        _engine.Execute(GetSQL("FileVideoDelete", id));
    }

    public DataFileVideo FileVideoDetailAllByFile(string file, long? nightId, long? targetId)
    {
        return ReadList<DataFileVideo>(GetSQL("FileVideoSelect", file, nightId, targetId), (video, reader) => video.Initialize(reader, true, true, true, true)).FirstOrDefault();
    }

    public DataFileVideo FileVideoDetailByFile(string file, long? nightId = null, long? targetId = null)
    {
        return ReadList<DataFileVideo>(GetSQL("FileVideoSelect", file, nightId, targetId), (video, reader) => video.Initialize(reader)).FirstOrDefault();
    }

    public List<DataFileVideo> FileVideoListAllByNight(long nightId)
    {
        return ReadList<DataFileVideo>(GetSQL("FileVideoSelect", null, nightId, null), (video, reader) => video.Initialize(reader, true, true, true, true));
    }

    public List<DataFileVideo> FileVideoListByTarget(long targetId)
    {
        return ReadList<DataFileVideo>(GetSQL("FileVideoSelect", null, null, targetId), (video, reader) => video.Initialize(reader, true, true, true, true));
    }

    public void FileVideoUpdate(DataFileVideo video)
    {
        _engine.Execute(GetSQL("FileVideoUpdate", video.ID, video.TargetID, video.File, video.Time, video.Ignore));
    }

    public DataGlobalBias GlobalBiasAdd(long equipmentId, string file)
    {
        // Global biases and darks belong to an equipment instead of a night.
        long id = _engine.ExecuteInsert(GetSQL("GlobalBiasAdd", equipmentId, file));
        return new DataGlobalBias() { ID = id, EquipmentID = equipmentId, File = file };
    }

    public void GlobalBiasDelete(long id)
    {
        _engine.Execute(GetSQL("GlobalBiasDelete", id));
    }

    public DataGlobalBias GlobalBiasDetailAllByFile(string file)
    {
        // The global file is found by its file name alone, with no night or equipment criterion.
        // The All variant only adds one flag to Initialize, over the same script.
        return ReadList<DataGlobalBias>(GetSQL("GlobalBiasDetailByFile", file), (bias, reader) => bias.Initialize(reader, true)).FirstOrDefault();
    }

    public DataGlobalBias GlobalBiasDetailByFile(string file)
    {
        return ReadList<DataGlobalBias>(GetSQL("GlobalBiasDetailByFile", file), (bias, reader) => bias.Initialize(reader)).FirstOrDefault();
    }

    public void GlobalBiasUpdate(DataGlobalBias bias)
    {
        // The values are the ID, then the file, then the equipment, following the same ID-first,
        // owner-last order as the night file updates.
        _engine.Execute(GetSQL("GlobalBiasUpdate", bias.ID, bias.File, bias.EquipmentID));
    }

    public DataGlobalDark GlobalDarkAdd(long equipmentId, string file, long? time)
    {
        long id = _engine.ExecuteInsert(GetSQL("GlobalDarkAdd", equipmentId, file, time));
        return new DataGlobalDark() { ID = id, EquipmentID = equipmentId, File = file, Time = time };
    }

    public void GlobalDarkDelete(long id)
    {
        _engine.Execute(GetSQL("GlobalDarkDelete", id));
    }

    public DataGlobalDark GlobalDarkDetailAllByFile(string file)
    {
        return ReadList<DataGlobalDark>(GetSQL("GlobalDarkDetailByFile", file), (dark, reader) => dark.Initialize(reader, true)).FirstOrDefault();
    }

    public DataGlobalDark GlobalDarkDetailByFile(string file)
    {
        return ReadList<DataGlobalDark>(GetSQL("GlobalDarkDetailByFile", file), (dark, reader) => dark.Initialize(reader)).FirstOrDefault();
    }

    public void GlobalDarkUpdate(DataGlobalDark dark)
    {
        _engine.Execute(GetSQL("GlobalDarkUpdate", dark.ID, dark.File, dark.Time, dark.EquipmentID));
    }

    #endregion

    #region System directory

    /// <summary>
    /// Directory of a target (Light\&lt;catalogue&gt;\&lt;name&gt; or Result\...), from the referential copy; null for an unknown target.
    /// </summary>
    public string GetSystemDirectory(string targetName, TargetDirectories type)
    {
        // The GetSystemCatalog script finds the catalog from the name. A null catalog means the
        // referential copy does not know the name, and no folder is built.
        DataRefCatalog catalog = ReadList<DataRefCatalog>(GetSQL("GetSystemCatalog", targetName), (item, reader) => item.Initialize(reader)).FirstOrDefault();

        if (catalog == null)
        {
            return null;
        }

        return GetSystemDirectory(catalog.Directory, targetName, type);
    }

    public string GetSystemDirectory(DataRefTarget target, TargetDirectories type)
    {
        // Here the folder name is the referential target's ID rather than a free name, and
        // target.Catalog must not be null.
        return GetSystemDirectory(target.Catalog.Directory, target.ID, type);
    }

    private static string GetSystemDirectory(string catalogDirectory, string targetName, TargetDirectories type)
    {
        // For example, the catalog directory Messier and the target M31 give Light\Messier\M31, or
        // Result\Messier\M31 for Result. Any type other than Result falls to Light.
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

    #region Equipments

    public DataEquipment EquipmentAdd(string name, string tube, string camera, string guide, string guideCamera, string mount, string system, bool isDefault, bool isDefaultSeestar)
    {
        long id = _engine.ExecuteInsert(GetSQL("EquipmentAdd", name, tube, camera, guide, guideCamera, mount, system, isDefault, isDefaultSeestar));
        // The equipment is read back through EquipmentDetail, so the returned object holds the row
        // as that script reads it.
        return EquipmentDetail(id);
    }

    public long EquipmentAttached(long id)
    {
        return ReadTotal(GetSQL("EquipmentAttached", id));
    }

    /// <summary>
    /// The equipment becomes the default one, the others are no longer.
    /// </summary>
    public void EquipmentDefaultChange(long id)
    {
        _engine.Execute(GetSQL("EquipmentDefaultChange", id));
    }

    /// <summary>
    /// The equipment becomes the default Seestar, the others are no longer.
    /// </summary>
    public void EquipmentDefaultSeestarChange(long id)
    {
        _engine.Execute(GetSQL("EquipmentDefaultSeestarChange", id));
    }

    public void EquipmentDelete(long id)
    {
        _engine.Execute(GetSQL("EquipmentDelete", id));
    }

    public DataEquipment EquipmentDetail(long id)
    {
        // The result is null for an unknown ID. As a consequence, EquipmentAdd also returns null
        // if the new row cannot be read back.
        return ReadList<DataEquipment>(GetSQL("EquipmentDetail", id), (data, reader) => data.Initialize(reader)).FirstOrDefault();
    }

    public List<DataEquipment> EquipmentList()
    {
        return ReadList<DataEquipment>(GetSQL("EquipmentList"), (data, reader) => data.Initialize(reader));
    }

    public void EquipmentUpdate(DataEquipment data)
    {
        _engine.Execute(GetSQL("EquipmentUpdate", data.ID, data.Name, data.Tube, data.Camera, data.Guide, data.GuideCamera, data.Mount, data.System, data.Default, data.DefaultSeestar));
    }

    #endregion

    #region Filters

    public DataFilter FilterAdd(string code, string name)
    {
        // Filters are identified by their code, so Execute runs the insert and no ID comes back.
        // The returned object is built from the arguments.
        _engine.Execute(GetSQL("FilterAdd", code, name));
        return new DataFilter() { Code = code, Name = name };
    }

    /// <summary>
    /// Number of lights and mosaics taken with the filter.
    /// </summary>
    public long FilterAttached(string code)
    {
        return ReadTotal(GetSQL("FilterAttached", code));
    }

    public void FilterDelete(string code)
    {
        _engine.Execute(GetSQL("FilterDelete", code));
    }

    public List<DataFilter> FilterList()
    {
        return ReadList<DataFilter>(GetSQL("FilterList"), (data, reader) => data.Initialize(reader));
    }

    public void FilterUpdate(DataFilter data)
    {
        _engine.Execute(GetSQL("FilterUpdate", data.Code, data.Name));
    }

    #endregion

    #region Sites

    public DataSite SiteAdd(string name, string description, double latitude, double longitude)
    {
        long id = _engine.ExecuteInsert(GetSQL("SiteAdd", name, description, latitude, longitude));
        // As with the files, the site object is built from the arguments and the new ID.
        return new DataSite() { ID = id, Name = name, Description = description, Latitude = latitude, Longitude = longitude };
    }

    /// <summary>
    /// Number of nights at the site.
    /// </summary>
    public long SiteAttached(long id)
    {
        return ReadTotal(GetSQL("SiteAttached", id));
    }

    public void SiteDelete(long id)
    {
        _engine.Execute(GetSQL("SiteDelete", id));
    }

    public List<DataSite> SiteList()
    {
        return ReadList<DataSite>(GetSQL("SiteList"), (data, reader) => data.Initialize(reader));
    }

    public void SiteUpdate(DataSite data)
    {
        _engine.Execute(GetSQL("SiteUpdate", data.ID, data.Name, data.Description, data.Latitude, data.Longitude));
    }

    #endregion

    #region Results

    /// <summary>
    /// Adds a processed picture; target is the referential target ID.
    /// </summary>
    public DataResult ResultAdd(long? nightId, string target, string file, DateTime? date)
    {
        // nightId may be null for a result kept without a night, such as the results that
        // NightDelete leaves behind.
        long id = _engine.ExecuteInsert(GetSQL("ResultAdd", nightId, target, file, date));
        return new DataResult() { ID = id, NightID = nightId, Target = target, File = file, Date = date };
    }

    public List<Tuple<string, long>> ResultCountByCatalog()
    {
        // The function overload of ReadList turns each row into a tuple, reading the NAME and
        // TOTAL columns.
        return ReadList(GetSQL("ResultCountByCatalog"), reader => new Tuple<string, long>(reader["NAME"].FromDbString(), reader["TOTAL"].FromDbLong()));
    }

    public long ResultCountFilter(string targetName, long? catalogId, long? typeId, string constellationId, long? seasonId)
    {
        // The count uses GetFilterSQL with no end script. Both magnitude bounds are passed as
        // null, so the values keep the same positions in TargetFilter as in the referential
        // queries.
        return ReadTotal(GetFilterSQL("ResultCountFilter", null, NamePattern(targetName), catalogId, typeId, constellationId, seasonId, null, null));
    }

    /// <summary>
    /// Number of different targets having a result.
    /// </summary>
    public long ResultCountUnique()
    {
        return ReadTotal(GetSQL("ResultCountUnique"));
    }

    public void ResultDelete(long id)
    {
        _engine.Execute(GetSQL("ResultDelete", id));
    }

    public DataResult ResultDetailByFile(string file)
    {
        // The file is matched by the ResultDetailByFile script and the first row is kept; the
        // result is null when no row matches.
        return ReadList<DataResult>(GetSQL("ResultDetailByFile", file), (data, reader) => data.Initialize(reader, true)).FirstOrDefault();
    }

    /// <summary>
    /// Most recent result of a referential target.
    /// </summary>
    public DataResult ResultLast(string target)
    {
        return ReadList<DataResult>(GetSQL("ResultLast", target), (data, reader) => data.Initialize(reader, true)).FirstOrDefault();
    }

    public List<DataResult> ResultList()
    {
        return ReadList<DataResult>(GetSQL("ResultList"), (data, reader) => data.Initialize(reader));
    }

    public List<DataResult> ResultListByNight(long nightId)
    {
        return ReadList<DataResult>(GetSQL("ResultListByNight", nightId), (data, reader) => data.Initialize(reader, true));
    }

    /// <summary>
    /// One page (from 1) of the results whose referential target matches the filter, by catalog.
    /// </summary>
    public List<DataResult> ResultListPageFilter(long page, long pageSize, string targetName, long? catalogId, long? typeId, string constellationId, long? seasonId)
    {
        // The values go in this order: the name pattern, catalog, type, constellation and season,
        // then the two unused magnitude bounds, then the page and page size for the
        // ResultListPageOrder end script.
        string sqlText = GetFilterSQL("ResultListPageFilter", "ResultListPageOrder", NamePattern(targetName), catalogId, typeId, constellationId, seasonId, null, null, page, pageSize);
        return ReadList<DataResult>(sqlText, (data, reader) => data.Initialize(reader, true));
    }

    public void ResultUpdate(DataResult data)
    {
        _engine.Execute(GetSQL("ResultUpdate", data.ID, data.NightID, data.Target, data.File, data.Date));
    }

    #endregion

    #region Parameters

    public string GetParameter(string name)
    {
        // The result is null when the parameter does not exist.
        return ReadList(GetSQL("GetParameter", name), reader => reader["PAR_VALUE"].FromDbString()).FirstOrDefault();
    }

    public void ParameterAdd(string name, string value)
    {
        _engine.Execute(GetSQL("ParameterAdd", name, value));
    }

    public void ParameterDelete(string name)
    {
        _engine.Execute(GetSQL("ParameterDelete", name));
    }

    #endregion

    #region Referential

    public void ReferentialCatalogAdd(DataRefCatalog data)
    {
        // The catalog carries its own ID, so Execute runs the insert and no new ID is read back;
        // the type, season, quadrant and zone adds work the same way.
        _engine.Execute(GetSQL("ReferentialCatalogAdd", data.ID, data.Name, data.Image, data.Directory, data.Order));
    }

    /// <summary>
    /// Catalog of a directory name.
    /// </summary>
    public DataRefCatalog ReferentialCatalogByCode(string directory)
    {
        return ReadList<DataRefCatalog>(GetSQL("ReferentialCatalogByCode", directory), (data, reader) => data.Initialize(reader)).FirstOrDefault();
    }

    public DataRefCatalog ReferentialCatalogByID(long id)
    {
        return ReadList<DataRefCatalog>(GetSQL("ReferentialCatalogByID", id), (data, reader) => data.Initialize(reader)).FirstOrDefault();
    }

    public List<DataRefCatalog> ReferentialCatalogList()
    {
        return ReadList<DataRefCatalog>(GetSQL("ReferentialCatalogList"), (data, reader) => data.Initialize(reader));
    }

    /// <summary>
    /// Empties the copy of the referential.
    /// </summary>
    public void ReferentialClean()
    {
        // Even a single script goes through ExecuteTransaction, so a failure rolls back whatever
        // that script had already changed.
        ExecuteTransaction(new List<string>() { GetSQL("ReferentialClean") });
    }

    public void ReferentialConstellationAdd(DataRefConstellation data)
    {
        // Nine values are passed in the order the ReferentialConstellationAdd script expects, with
        // the season, quadrant and zone IDs last.
        _engine.Execute(GetSQL("ReferentialConstellationAdd", data.ID, data.Label, data.LabelLatin, data.MainStar, data.Declination, data.RightAssencion,
            data.SeasonID, data.QuadrantID, data.ZoneID));
    }

    public List<DataRefConstellation> ReferentialConstellationList()
    {
        return ReadList<DataRefConstellation>(GetSQL("ReferentialConstellationList"), (data, reader) => data.Initialize(reader, true, true, true));
    }

    public DataRefConstellation ReferentialConstellationSelect(string code)
    {
        return ReadList<DataRefConstellation>(GetSQL("ReferentialConstellationSelect", code), (data, reader) => data.Initialize(reader, true, true, true)).FirstOrDefault();
    }

    public void ReferentialQuadrantAdd(DataRefQuadrant data)
    {
        _engine.Execute(GetSQL("ReferentialQuadrantAdd", data.ID, data.Name));
    }

    public List<DataRefQuadrant> ReferentialQuadrantList()
    {
        return ReadList<DataRefQuadrant>(GetSQL("ReferentialQuadrantList"), (data, reader) => data.Initialize(reader));
    }

    public void ReferentialSeasonAdd(DataRefSeason data)
    {
        _engine.Execute(GetSQL("ReferentialSeasonAdd", data.ID, data.Name));
    }

    public List<DataRefSeason> ReferentialSeasonList()
    {
        return ReadList<DataRefSeason>(GetSQL("ReferentialSeasonList"), (data, reader) => data.Initialize(reader));
    }

    /// <summary>
    /// Adds the targets in one transaction.
    /// </summary>
    public void ReferentialTargetAddBatch(List<DataRefTarget> datas)
    {
        // The script is read once and then formatted per target. Select is lazy, so the formatting
        // happens inside the try of ExecuteTransaction, and a failing target also rolls back the
        // targets inserted before it. An empty list begins and commits a transaction that does
        // nothing.
        string sqlText = GetSQL("ReferentialTargetAdd");
        ExecuteTransaction(datas.Select(data => _engine.FormatSQL(sqlText, data.ID, data.Name, data.Messier, data.NGC, data.IC, data.Caldwell, data.SH2, data.Image,
            data.RightAssencion, data.Declination, data.Magnitude, data.MagnitudeB, data.MagnitudeJ, data.MagnitudeH, data.MagnitudeK, data.MagnitudeSurface,
            data.Distance, data.CatalogID, data.ConstellationID, data.TypeID)));
    }

    public long ReferentialTargetCount()
    {
        return ReadTotal(GetSQL("ReferentialTargetCount"));
    }

    public List<Tuple<string, long>> ReferentialTargetCountByCatalog()
    {
        return ReadList(GetSQL("ReferentialTargetCountByCatalog"), reader => new Tuple<string, long>(reader["NAME"].FromDbString(), reader["TOTAL"].FromDbLong()));
    }

    public long ReferentialTargetCountFilter(string targetName, long? catalogId, long? typeId, string constellationId, long? seasonId, double? magnitudeMin, double? magnitudeMax)
    {
        // This takes the same filter values as ReferentialTargetListPageFilter, without the page
        // arguments and without an end script.
        return ReadTotal(GetFilterSQL("ReferentialTargetCountFilter", null, NamePattern(targetName), catalogId, typeId, constellationId, seasonId, magnitudeMin, magnitudeMax));
    }

    public DataRefTarget ReferentialTargetDetail(string id)
    {
        // The shared select start is joined to the detail condition, and the combined text is
        // formatted once with the ID.
        string sqlText = _engine.FormatSQL(GetSQL("ReferentialTargetSelect") + GetSQL("ReferentialTargetDetail"), id);
        return ReadList<DataRefTarget>(sqlText, (data, reader) => data.Initialize(reader, true, true, true, true, true, true)).FirstOrDefault();
    }

    /// <summary>
    /// One page (from 1) of the referential targets matching the filter, by catalog, with their number of results.
    /// </summary>
    public List<DataRefTarget> ReferentialTargetListPageFilter(long page, long pageSize, string targetName, long? catalogId, long? typeId, string constellationId, long? seasonId,
        double? magnitudeMin, double? magnitudeMax)
    {
        // The referential start, TargetFilter and the page end are joined before formatting, so
        // the values run across all three scripts in this order, with the page and page size last.
        string sqlText = GetFilterSQL("ReferentialTargetSelect", "ReferentialTargetListPageFilter", NamePattern(targetName), catalogId, typeId, constellationId, seasonId,
            magnitudeMin, magnitudeMax, page, pageSize);
        return ReadList<DataRefTarget>(sqlText, (data, reader) => data.Initialize(reader, true, true, true, true, true, true));
    }

    public void ReferentialTypeAdd(DataRefType data)
    {
        _engine.Execute(GetSQL("ReferentialTypeAdd", data.ID, data.Name));
    }

    public List<DataRefType> ReferentialTypeList()
    {
        return ReadList<DataRefType>(GetSQL("ReferentialTypeList"), (data, reader) => data.Initialize(reader));
    }

    public void ReferentialZoneAdd(DataRefZone data)
    {
        _engine.Execute(GetSQL("ReferentialZoneAdd", data.ID, data.Name));
    }

    /// <summary>
    /// Target names of the nights and targets of the results that the referential does not know.
    /// </summary>
    public List<string> GetInvalidTargets()
    {
        return ReadList(GetSQL("GetInvalidTargets"), reader => reader["NAME"].FromDbString());
    }

    /// <summary>
    /// Removes '-', '/' and spaces from the target names unknown to the referential, as their folders are renamed.
    /// </summary>
    public void UpdateInvalidID()
    {
        _engine.Execute(GetSQL("UpdateInvalidID"));
    }

    #endregion

    #region Diagnostics

    public List<DataFileBias> DiagnosticFileBiasList()
    {
        return ReadList<DataFileBias>(GetSQL("DiagnosticFileBiasList"), (data, reader) => data.Initialize(reader, true));
    }

    public List<DataFileDark> DiagnosticFileDarkList()
    {
        return ReadList<DataFileDark>(GetSQL("DiagnosticFileDarkList"), (data, reader) => data.Initialize(reader, true));
    }

    public List<DataFileFlat> DiagnosticFileFlatList()
    {
        return ReadList<DataFileFlat>(GetSQL("DiagnosticFileFlatList"), (data, reader) => data.Initialize(reader, false, true));
    }

    public List<DataFileLight> DiagnosticFileLightList()
    {
        return ReadList<DataFileLight>(GetSQL("DiagnosticFileLightList"), (data, reader) => data.Initialize(reader, false, true, true));
    }

    public List<DataFileMosaic> DiagnosticFileMosaicList()
    {
        return ReadList<DataFileMosaic>(GetSQL("DiagnosticFileMosaicList"), (data, reader) => data.Initialize(reader, false, true, true));
    }

    public List<DataGlobalBias> DiagnosticGlobalBiasList()
    {
        // Global biases are read without any Initialize flag, unlike the night biases above.
        return ReadList<DataGlobalBias>(GetSQL("DiagnosticGlobalBiasList"), (data, reader) => data.Initialize(reader));
    }

    public List<DataGlobalDark> DiagnosticGlobalDarkList()
    {
        return ReadList<DataGlobalDark>(GetSQL("DiagnosticGlobalDarkList"), (data, reader) => data.Initialize(reader));
    }

    public List<DataResult> DiagnosticResultAll()
    {
        // This returns the same rows with the same initialization as ResultList.
        return ResultList();
    }

    /// <summary>
    /// Referential ID and catalog directory of a target name.
    /// </summary>
    public DataTargetInfo DiagnosticTargetInfo(string targetName)
    {
        return ReadList<DataTargetInfo>(GetSQL("DiagnosticTargetInfo", targetName), (data, reader) => data.Initialize(reader)).FirstOrDefault();
    }

    #endregion

    #region Private methods (queries)

    private void ExecuteTransaction(IEnumerable<string> scripts)
    {
        // The transaction begins, every script runs in order, and then the transaction commits.
        // The first script that fails stops the loop.
        _engine.BeginTransaction();
        try
        {
            foreach (string sqlText in scripts)
            {
                _engine.Execute(sqlText);
            }

            _engine.EndTransaction(TransactionStates.Commit);
        }
        catch
        {
            // Any exception rolls back all the scripts that already ran. The exception is then
            // rethrown with its stack trace unchanged.
            _engine.EndTransaction(TransactionStates.Rollback);
            throw;
        }
    }

    /// <summary>
    /// SQL text of a query on the referential targets: its start, the TargetFilter and its end (none when null).
    /// </summary>
    private string GetFilterSQL(string start, string end, params object[] values)
    {
        // For example, ResultCountFilter with a null end formats ResultCountFilter followed by
        // TargetFilter. With an end name, that script is appended after TargetFilter, and the
        // values are formatted once across the joined text.
        return _engine.FormatSQL(GetSQL(start) + GetSQL("TargetFilter") + (end == null ? string.Empty : GetSQL(end)), values);
    }

    private string GetSQL(string name, params object[] values)
    {
        // This overload formats the script with the values. A call with no value, such as
        // GetSQL("NightList"), binds to GetSQL(string) instead, because C# prefers that form over
        // an empty params array, so such scripts never pass through FormatSQL. For the same
        // reason, the inner GetSQL(name) call here reads the resource and does not call this
        // overload again.
        return _engine.FormatSQL(GetSQL(name), values);
    }

    /// <summary>
    /// LIKE pattern of an optional name filter (NULL when empty).
    /// </summary>
    private static string NamePattern(string name)
    {
        // For example, "Andromeda" gives "%andromeda%", while null, empty or blank input gives
        // null. The name is not trimmed, and ToLower follows the current culture.
        return string.IsNullOrWhiteSpace(name) ? null : "%" + name.ToLower() + "%";
    }

    private List<T> ReadList<T>(string sqlText, Func<SQLiteDataReader, T> read)
    {
        List<T> list = new List<T>();

        // The reader is disposed when the using block ends, so the returned list holds no open
        // reader and the caller can run another query at once.
        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                // The read function is called once per row. A query with no row gives an empty
                // list, never null.
                list.Add(read(reader));
            }
        }

        return list;
    }

    private List<T> ReadList<T>(string sqlText, Action<T, SQLiteDataReader> initialize) where T : new()
    {
        return ReadList(sqlText, reader =>
        {
            // A new T is created for every row, so rows never share an instance.
            T data = new T();
            initialize(data, reader);
            return data;
        });
    }

    private long ReadTotal(string sqlText)
    {
        // The script must name its count column TOTAL. Only the first row counts, and a script
        // with no row gives 0.
        return ReadList(sqlText, reader => reader["TOTAL"].FromDbLong()).FirstOrDefault();
    }

    #endregion

    #endregion

    #region Private methods

    private string GetSQL(string name)
    {
        // The resource name is BradaRa.Client.Assets.Database.Source.<name>.sql. An unknown name
        // leaves the stream null, and the StreamReader constructor then throws
        // ArgumentNullException.
        using (Stream stream = _assembly.GetManifestResourceStream("BradaRa.Client.Assets.Database.Source." + name + ".sql"))
        {
            // Latin1 reads each byte as one character, so the scripts must be stored in Latin-1.
            // Accented text stored as UTF-8 would come out wrong.
            using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
            {
                return reader.ReadToEnd();
            }
        }
    }

    #endregion
}
