// Stand-in for the BradaRa update server: answers the update definition built from the files its folder holds
// (the referential Database.db, built by ReferentialDatabaseBuilder when missing, and one media zip per media folder,
// under Medias) and serves those files. The media zips hold a blank placeholder image for each catalogue and for each
// designation of the targets of Database.db (Messier/M1.jpg, NGC/NGC1952.jpg...; Catalogs and Messier go in the general
// media) and for each image it names. The database version is its REF_Version, a zip's version its date. It holds no
// application update and no auto updater: their version is "0" and their address empty.

using System.IO.Compression;
using System.Net;
using System.Text.Json;
using BradaRa.Common;

namespace BradaRa.Stubs;

public sealed class UpdateStandIn
{
    private static readonly string[] MEDIAS = { "MediaGeneral", "MediaCaldwell", "MediaIC", "MediaNGC", "MediaSH2" };

    /// <summary>
    /// Blank placeholder image (64x64 white PNG)
    /// </summary>
    private static readonly byte[] PLACEHOLDER = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAEAAAABACAAAAACPAi4CAAAAKUlEQVR42u3MQREAAAwCIPuX1hD77SAA6VEEAoFAIBAIBAKBQCAQfA8Gpwvw4qrwDDIAAAAASUVORK5CYII=");

    private const string IMAGES = @"
        SELECT 'Catalogs/' || CAT_DIR || '.jpg' FROM REF_CATALOG
        UNION SELECT 'Messier/' || TAR_MESSIER || '.jpg' FROM REF_TARGET WHERE TAR_MESSIER IS NOT NULL
        UNION SELECT 'NGC/' || TAR_NGC || '.jpg' FROM REF_TARGET WHERE TAR_NGC IS NOT NULL
        UNION SELECT 'IC/' || TAR_IC || '.jpg' FROM REF_TARGET WHERE TAR_IC IS NOT NULL
        UNION SELECT 'Caldwell/' || TAR_CALDWELL || '.jpg' FROM REF_TARGET WHERE TAR_CALDWELL IS NOT NULL
        UNION SELECT 'SH2/' || TAR_SH2 || '.jpg' FROM REF_TARGET WHERE TAR_SH2 IS NOT NULL
        UNION SELECT TAR_IMAGE FROM REF_TARGET WHERE TAR_IMAGE IS NOT NULL
        UNION SELECT CAT_IMAGE FROM REF_CATALOG WHERE CAT_IMAGE IS NOT NULL";

    private readonly string _folder;

    public UpdateStandIn(string folder)
    {
        _folder = folder;
    }

    private string DatabaseFile => Path.Combine(_folder, "Database.db");

    private string MediasFolder => Path.Combine(_folder, "Medias");

    /// <summary>
    /// Builds the files it lacks : Database.db and the media zips
    /// </summary>
    public void Prepare()
    {
        Directory.CreateDirectory(MediasFolder);
        if (!System.IO.File.Exists(DatabaseFile))
            ReferentialDatabaseBuilder.Build(DatabaseFile);
        if (MEDIAS.All(m => System.IO.File.Exists(Path.Combine(MediasFolder, m + ".zip"))))
            return;

        Dictionary<string, ZipArchive> zips = MEDIAS.ToDictionary(m => m, m => new ZipArchive(System.IO.File.Create(Path.Combine(MediasFolder, m + ".zip")), ZipArchiveMode.Create));
        HashSet<string> entries = new HashSet<string>();
        try
        {
            foreach (string image in Query(IMAGES))
            {
                // "Datas\NGC\NGC7000.jpg" : extracted by the client into its Datas folder
                List<string> parts = image.Split('/', '\\').Where(p => p.Length > 0).ToList();
                if (parts.Count > 0 && parts[0].Equals("Datas", StringComparison.OrdinalIgnoreCase))
                    parts.RemoveAt(0);
                if (parts.Count < 2)
                    continue;
                string media = "Media" + parts[0].ToUpperInvariant() switch { "CALDWELL" => "Caldwell", "IC" => "IC", "NGC" => "NGC", "SH2" => "SH2", _ => "General" };
                string entry = string.Join("/", parts);
                if (entries.Add(entry))
                {
                    using Stream stream = zips[media].CreateEntry(entry).Open();
                    stream.Write(PLACEHOLDER);
                }
            }
        }
        finally
        {
            foreach (ZipArchive zip in zips.Values)
                zip.Dispose();
        }
    }

    /// <summary>
    /// Definition of the updates
    /// </summary>
    public void Definition(HttpListenerContext context)
    {
        string files = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/update/files/";
        Dictionary<string, object> definition = new Dictionary<string, object>
        {
            ["app"] = new { version = "0", url = "" },
            ["autoUpdater"] = new { version = "0", url = "" },
            ["database"] = new { version = Query("SELECT PAR_VALUE FROM REF_PARAMETER WHERE PAR_ID = 'REF_Version'").Single(), url = files + "Database.db" },
        };
        foreach (string media in MEDIAS)
        {
            string zip = Path.Combine(MediasFolder, media + ".zip");
            definition[char.ToLowerInvariant(media[0]) + media.Substring(1)] = new { version = System.IO.File.GetLastWriteTimeUtc(zip).ToString("yyyyMMddHHmmss"), url = files + media + ".zip" };
        }
        StandInServer.Reply(context.Response, 200, "application/json", JsonSerializer.Serialize(definition));
    }

    /// <summary>
    /// One of the files it holds
    /// </summary>
    public void File(HttpListenerContext context, string name)
    {
        string file = new[] { Path.Combine(_folder, Path.GetFileName(name)), Path.Combine(MediasFolder, Path.GetFileName(name)) }.FirstOrDefault(System.IO.File.Exists);
        if (file == null)
        {
            StandInServer.Reply(context.Response, 404, "text/plain", "Not found");
            return;
        }
        using FileStream stream = System.IO.File.OpenRead(file);
        context.Response.ContentType = "application/octet-stream";
        context.Response.ContentLength64 = stream.Length;
        stream.CopyTo(context.Response.OutputStream);
    }

    /// <summary>
    /// First column of a query on the referential database
    /// </summary>
    private List<string> Query(string sql)
    {
        List<string> values = new List<string>();
        using DatabaseEngine engine = new DatabaseEngine();
        engine.Open(DatabaseFile, TransactionStrategies.Optimist, false);
        using var reader = engine.GetReader(sql);
        while (reader.Read())
            values.Add(reader.GetString(0));
        return values;
    }
}
