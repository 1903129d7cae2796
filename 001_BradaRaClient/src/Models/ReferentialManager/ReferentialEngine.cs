/*
 * Opens a referential database file only when it exists and exposes query commands over it.
 * Dispose releases the commands before the database engine they read from, and clears both
 * references.
 */
#region

using System;
using System.IO;
using BradaRa.Common;
using BradaRa.Common.ReferentialData;
using BradaRa.Client.Models.SourceManager;

#endregion

namespace BradaRa.Client.Models.ReferentialManager;

public sealed class ReferentialEngine : IDisposable
{
    private string _filename;
    private DatabaseEngine _engine;
    private ReferentialCommands _commands;

    public ReferentialCommands Commands => _commands;

    public ReferentialEngine(string filename)
    {
        _filename = filename;

        OpenEngine();
    }

    public void Dispose()
    {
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

    private void OpenEngine()
    {
        // When the file is missing, both _engine and _commands stay null, so Commands returns null
        // and callers must check for that.
        if (File.Exists(_filename) == false)
        {
            return;
        }

        _engine = new DatabaseEngine();
        _engine.Open(_filename, TransactionStrategies.ActiveReadSharedWrite, false);
        _commands = new ReferentialCommands(_engine);
    }
}
