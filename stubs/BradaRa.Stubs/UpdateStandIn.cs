// Stand-in for the BradaRa update server: answers the update definition built from the files its folder holds
// (the referential Database.db and one media zip per media folder, under Medias) and serves those files. It holds no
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

    private readonly string _folder;

    public UpdateStandIn(string folder)
    {
        _folder = folder;
    }

    private string DatabaseFile => Path.Combine(_folder, "Database.db");

    private string MediasFolder => Path.Combine(_folder, "Medias");

    /// <summary>
    /// Builds the files it lacks : the media zips, with a blank image for each image the database names
    /// </summary>
    public void Prepare()
    {
        Directory.CreateDirectory(MediasFolder);
        if (MEDIAS.All(m => System.IO.File.Exists(Path.Combine(MediasFolder, m + ".zip"))))
            return;

        Dictionary<string, ZipArchive> zips = MEDIAS.ToDictionary(m => m, m => ZipFile.Open(Path.Combine(MediasFolder, m + ".zip"), ZipArchiveMode.Create));
        try
        {
            foreach (string image in DatabaseImages())
            {
                // "Datas\NGC\NGC7000.jpg" : extracted by the client into its Datas folder
                List<string> parts = image.Split('/', '\\').Where(p => p.Length > 0).ToList();
                if (parts.Count > 0 && parts[0].Equals("Datas", StringComparison.OrdinalIgnoreCase))
                    parts.RemoveAt(0);
                if (parts.Count < 2)
                    continue;
                string media = "Media" + parts[0].ToUpperInvariant() switch { "CALDWELL" => "Caldwell", "IC" => "IC", "NGC" => "NGC", "SH2" => "SH2", _ => "General" };
                string entry = string.Join("/", parts);
                if (zips[media].GetEntry(entry) == null)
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
    /// Definition of the updates : the version of each file is its date
    /// </summary>
    public void Definition(HttpListenerContext context)
    {
        string files = context.Request.Url.GetLeftPart(UriPartial.Authority) + "/update/files/";
        Dictionary<string, object> definition = new Dictionary<string, object>
        {
            ["app"] = new { version = "0", url = "" },
            ["autoUpdater"] = new { version = "0", url = "" },
            ["database"] = new { version = System.IO.File.GetLastWriteTimeUtc(DatabaseFile).ToString("yyyyMMddHH"), url = files + "Database.db" },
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
    /// Images named by the referential database (targets and catalogues)
    /// </summary>
    private List<string> DatabaseImages()
    {
        List<string> images = new List<string>();
        if (!System.IO.File.Exists(DatabaseFile))
            return images;

        using DatabaseEngine engine = new DatabaseEngine();
        engine.Open(DatabaseFile, TransactionStrategies.Optimist, false);
        foreach (string sql in new[] { "SELECT TAR_IMAGE FROM REF_TARGET", "SELECT CAT_IMAGE FROM REF_CATALOG" })
        {
            using var reader = engine.GetReader(sql);
            while (reader.Read())
                if (!reader.IsDBNull(0))
                    images.Add(reader.GetString(0));
        }
        return images;
    }
}
