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
