/*
 * Opens a source directory's Datas.db on construction and exposes its command set. Update converts
 * a directory still in the legacy layout, and the GetFilename overloads build where each kind of
 * file is stored under the directory. A new database receives its schema from embedded SQL scripts
 * unless the directory is legacy, in which case its conversion supplies the schema. Dispose
 * releases the commands before the engine they were built on.
 */
#region

using System;
using System.IO;
using System.Reflection;
using System.Text;
using BradaRa.Common;
using BradaRa.Client.DataModels;
using BradaRa.Client.DataModels.Sources;
using BradaRa.Client.Models.Convertions;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.ViewModels;

#endregion

namespace BradaRa.Client.Models.SourceManager;

/// <summary>
/// The user's source : the database Datas.db of the source directory and the tree of its files.
/// </summary>
public sealed class SourceEngine : IDisposable
{
    /// <summary>
    /// Root that every file path and the database path are combined with; it is set once in the
    /// constructor.
    /// </summary>
    private readonly string _directory;
    private DatabaseEngine _engine;
    private DatabaseCommands _commands;

    public DatabaseCommands Commands => _commands;

    /// <summary>
    /// The directory still has the legacy layout (folders scanned, settings in .datas) : it must be converted.
    /// </summary>
    public bool IsToConvert => File.Exists(Path.Combine(_directory, ".datas", "settings.dat"));

    public SourceEngine(string directory)
    {
        _directory = directory;

        OpenEngine();
    }

    /// <summary>
    /// Brings the directory to the current layout : a legacy source is converted into Datas.db and the current tree.
    /// </summary>
    public void Update()
    {
        // Only a legacy directory is converted, using the already open engine and the result path
        // from the application settings.
        if (IsToConvert)
            new SourceConvertionScratch(_engine, _directory, MainViewModel.Instance.Settings.GetData().PathResult).Start();
    }

    public void Dispose()
    {
        // Commands are released before the engine they wrap, and both are nulled so that a second
        // Dispose does nothing.
        if (_commands != null)
        {
            _commands.Dispose();
            _commands = null;
        }

        if (_engine != null)
        {
            _engine.Dispose();
            _engine = null;
        }
    }

    #region File names

    public string GetFilename(FileCategories category, string file, SourceNightDataModel night)
    {
        return Path.Combine(_directory, category.ToString(), night.Date.ToString("yyyy"), night.Date.ToString("yyyy-MM-dd"), night.ID.ToString(), file);
    }

    public string GetFilename(FileCategories category, string file, SourceTargetDataModel target)
    {
        // The category is not used here: the file sits directly in the target's night folder.
        return Path.Combine(GetTargetDirectory(target), file);
    }

    public string GetFilename(FileCategories category, string file, SourceTargetDataModel target, long posX, long posY)
    {
        // A mosaic panel gets a subfolder named from its position, for example posX 2 and posY 3
        // give "2-3".
        return Path.Combine(GetTargetDirectory(target), posX.ToString() + "-" + posY.ToString(), file);
    }

    public string GetFilename(FileCategories category, string file, long equipmentId)
    {
        string type = category == FileCategories.GlobalBias ? "Bias" : "Dark";

        return Path.Combine(_directory, "Global", type, equipmentId.ToString(), file);
    }

    #endregion

    #region Private methods

    private string GetTargetDirectory(SourceTargetDataModel target)
    {
        // The target's Light root comes from the database via its name, followed by the night's
        // year, date and ID, so this needs the commands open, meaning before Dispose.
        return Path.Combine(_directory, _commands.GetSystemDirectory(target.Name, TargetDirectories.Light),
            target.Night.Date.ToString("yyyy"), target.Night.Date.ToString("yyyy-MM-dd"), target.Night.ID.ToString());
    }

    private void OpenEngine()
    {
        string databaseFile = Path.Combine(_directory, "Datas.db");
        // Existence is tested before Open, so that the test reflects the directory's state before
        // the engine touches the database file.
        bool create = !File.Exists(databaseFile);

        _engine = new DatabaseEngine();
        _engine.Open(databaseFile, TransactionStrategies.Optimist, true);
        _commands = new DatabaseCommands(_engine);

        // A new source gets the schemas; a legacy one gets them from its conversion
        if (create && !IsToConvert)
        {
            // The two embedded scripts are run in order, Creation before CreationReferences, each
            // read as Latin-1 text and executed as a whole.
            Assembly assembly = Assembly.GetExecutingAssembly();
            foreach (string name in new[] { "Creation", "CreationReferences" })
            {
                using (Stream stream = assembly.GetManifestResourceStream("BradaRa.Client.Assets.Database." + name + ".sql"))
                using (StreamReader reader = new StreamReader(stream, Encoding.Latin1))
                {
                    _engine.Execute(reader.ReadToEnd());
                }
            }
        }
    }

    #endregion
}
