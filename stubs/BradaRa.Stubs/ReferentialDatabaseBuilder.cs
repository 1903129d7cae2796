// Stand-in for the build of the published referential database (Database.db): CreationReferences.sql + ReferentialData.sql.
using System.Reflection;
using System.Text;
using BradaRa.Common;

namespace BradaRa.Stubs;

public static class ReferentialDatabaseBuilder
{
    /// <summary>
    /// Creates the referential database file (replaced if it exists) from the referential schema and the data script.
    /// </summary>
    public static void Build(string databaseFile)
    {
        if (File.Exists(databaseFile))
        {
            File.Delete(databaseFile);
        }

        using DatabaseEngine engine = new DatabaseEngine();
        engine.Open(databaseFile, TransactionStrategies.Pessimistic, true);
        engine.Execute(GetScript("CreationReferences.sql", Encoding.Latin1));
        engine.Execute(GetScript("ReferentialData.sql", Encoding.UTF8));
    }

    private static string GetScript(string name, Encoding encoding)
    {
        using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("BradaRa.Stubs." + name);
        using StreamReader reader = new StreamReader(stream, encoding);
        return reader.ReadToEnd();
    }
}
