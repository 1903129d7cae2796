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

    #endregion

    #region Targets

    #endregion

    #region Files

    #endregion

    #region System directory

    #endregion

    // ----- Part 2 -----

    #region Equipments

    public DataEquipment EquipmentAdd(string name, string tube, string camera, string guide, string guideCamera, string mount, string system, bool isDefault, bool isDefaultSeestar)
    {
        long id = _engine.ExecuteInsert(GetSQL("EquipmentAdd", name, tube, camera, guide, guideCamera, mount, system, isDefault, isDefaultSeestar));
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
        long id = _engine.ExecuteInsert(GetSQL("ResultAdd", nightId, target, file, date));
        return new DataResult() { ID = id, NightID = nightId, Target = target, File = file, Date = date };
    }

    public List<Tuple<string, long>> ResultCountByCatalog()
    {
        return ReadList(GetSQL("ResultCountByCatalog"), reader => new Tuple<string, long>(reader["NAME"].FromDbString(), reader["TOTAL"].FromDbLong()));
    }

    public long ResultCountFilter(string targetName, long? catalogId, long? typeId, string constellationId, long? seasonId)
    {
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
        ExecuteTransaction(new List<string>() { GetSQL("ReferentialClean") });
    }

    public void ReferentialConstellationAdd(DataRefConstellation data)
    {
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
        return ReadTotal(GetFilterSQL("ReferentialTargetCountFilter", null, NamePattern(targetName), catalogId, typeId, constellationId, seasonId, magnitudeMin, magnitudeMax));
    }

    public DataRefTarget ReferentialTargetDetail(string id)
    {
        string sqlText = _engine.FormatSQL(GetSQL("ReferentialTargetSelect") + GetSQL("ReferentialTargetDetail"), id);
        return ReadList<DataRefTarget>(sqlText, (data, reader) => data.Initialize(reader, true, true, true, true, true, true)).FirstOrDefault();
    }

    /// <summary>
    /// One page (from 1) of the referential targets matching the filter, by catalog, with their number of results.
    /// </summary>
    public List<DataRefTarget> ReferentialTargetListPageFilter(long page, long pageSize, string targetName, long? catalogId, long? typeId, string constellationId, long? seasonId,
        double? magnitudeMin, double? magnitudeMax)
    {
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
        return ReadList<DataGlobalBias>(GetSQL("DiagnosticGlobalBiasList"), (data, reader) => data.Initialize(reader));
    }

    public List<DataGlobalDark> DiagnosticGlobalDarkList()
    {
        return ReadList<DataGlobalDark>(GetSQL("DiagnosticGlobalDarkList"), (data, reader) => data.Initialize(reader));
    }

    public List<DataResult> DiagnosticResultAll()
    {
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

    #region Private methods of the part 2

    private void ExecuteTransaction(IEnumerable<string> scripts)
    {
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
            _engine.EndTransaction(TransactionStates.Rollback);
            throw;
        }
    }

    /// <summary>
    /// SQL text of a query on the referential targets: its start, the TargetFilter and its end (none when null).
    /// </summary>
    private string GetFilterSQL(string start, string end, params object[] values)
    {
        return _engine.FormatSQL(GetSQL(start) + GetSQL("TargetFilter") + (end == null ? string.Empty : GetSQL(end)), values);
    }

    private string GetSQL(string name, params object[] values)
    {
        return _engine.FormatSQL(GetSQL(name), values);
    }

    /// <summary>
    /// LIKE pattern of an optional name filter (NULL when empty).
    /// </summary>
    private static string NamePattern(string name)
    {
        return string.IsNullOrWhiteSpace(name) ? null : "%" + name.ToLower() + "%";
    }

    private List<T> ReadList<T>(string sqlText, Func<SQLiteDataReader, T> read)
    {
        List<T> list = new List<T>();

        using (SQLiteDataReader reader = _engine.GetReader(sqlText))
        {
            while (reader.Read() == true)
            {
                list.Add(read(reader));
            }
        }

        return list;
    }

    private List<T> ReadList<T>(string sqlText, Action<T, SQLiteDataReader> initialize) where T : new()
    {
        return ReadList(sqlText, reader =>
        {
            T data = new T();
            initialize(data, reader);
            return data;
        });
    }

    private long ReadTotal(string sqlText)
    {
        return ReadList(sqlText, reader => reader["TOTAL"].FromDbLong()).FirstOrDefault();
    }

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
