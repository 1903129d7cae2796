/*
 * Exercises the client's network services against a local HTTP server started for each test on a
 * free loopback port. The services covered are the update definition and its downloads, the
 * weather forecast, and the upload of support logs and bug mails. The constructor sets the static
 * RESTHelper.ServerAddress and starts the server on that address. Dispose stops the server and
 * removes the temporary folder, which holds the server files under server and the client downloads
 * under client. Two tests need no server: CompareVersion, and the night computation run on
 * hand-built weather data.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using BradaRa.Client.DataModels;
using BradaRa.Client.Models;
using BradaRa.Client.Models.ReferentialManager;
using BradaRa.Client.Models.Weather;
using BradaRa.Common.RESTEngine;
using BradaRa.Common.Updater;
using BradaRa.Stubs;
using Xunit;

namespace BradaRa.Tests;

// The update step, the forecast and the support upload against the stand-in server, started here on 127.0.0.1.
public class ServicesTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("bradara").FullName;
    private readonly StandInServer _server;

    public ServicesTests()
    {
        _server = new StandInServer(Path.Combine(_dir, "server"));
        // The address is static, so it is set before the server starts and before any service
        // call. The trailing slash lets relative paths such as update/files/MediaNGC.zip be
        // appended directly.
        RESTHelper.ServerAddress = $"http://127.0.0.1:{FreePort()}/";
        _server.Start(RESTHelper.ServerAddress);
    }

    public void Dispose()
    {
        _server.Stop();
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// Binding to port 0 lets the system choose a free loopback port. The listener is stopped at
    /// once so the server can bind that port.
    /// </summary>
    private static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [Fact]
    public async Task UpdateStepDownloadsDatabaseAndMedias()
    {
        long downloaded = 0;
        // Each report overwrites downloaded with the byte count so far. After the download it
        // holds the last count, which must equal the file size.
        ProgressChangedHandler progress = (total, bytes, percent) => downloaded = bytes;
        // Service is reached through the type, so the handler lives beyond this test and is
        // removed in finally. Otherwise later downloads would keep writing to this test's local.
        SystemBLL.Service.ProgressChanged += progress;
        try
        {
            RESTResult<UpdaterDefinitionDTO> infos = await SystemBLL.GetUpdateInfos();
            Assert.False(infos.IsError, infos.Exception?.ToString());
            UpdaterDefinitionDTO definition = infos.Result;
            // CompareVersion is true only when the first version is newer, so the served app
            // version must not be newer than 1.0.0.
            Assert.False(SystemBLL.CompareVersion(definition.App.Version, "1.0.0"));

            string datas = Directory.CreateDirectory(Path.Combine(_dir, "client", "Datas")).FullName;
            string database = Path.Combine(datas, "Database.db");
            // The downloaded file is opened as a referential, and its REF_Version parameter must
            // equal the version the definition announces.
            Assert.False((await SystemBLL.DownloadDatabase(definition.Database.Url, database)).IsError);
            Assert.Equal(new FileInfo(database).Length, downloaded);
            string ngc;
            using (ReferentialEngine referential = new ReferentialEngine(database))
            {
                Assert.Equal(definition.Database.Version, referential.Commands.GetParameter("REF_Version"));
                // An NGC designation taken from the downloaded data names the image later checked
                // in the extracted NGC media.
                ngc = referential.Commands.TargetList().First(t => t.NGC != null).NGC;
            }

            // All five archives extract into the same Datas folder, and together they must produce
            // the six folders checked next.
            foreach (UpdaterItemDTO media in new[] { definition.MediaGeneral, definition.MediaCaldwell, definition.MediaIC, definition.MediaNGC, definition.MediaSH2 })
            {
                Assert.False((await SystemBLL.DownloadAndExtractImages(media.Url, datas)).IsError);
            }
            Assert.All(new[] { "Catalogs", "Messier", "Caldwell", "IC", "NGC", "SH2" }, dir => Assert.True(Directory.Exists(Path.Combine(datas, dir)), dir));
            Assert.True(File.Exists(Path.Combine(datas, "NGC", ngc + ".jpg")));
            // The updater archive extracts into its own Updater folder beside Datas.
            Assert.False((await SystemBLL.DownloadAndExtractUpdater(definition.AutoUpdater.Url, Path.Combine(_dir, "client", "Updater"))).IsError);
        }
        finally
        {
            SystemBLL.Service.ProgressChanged -= progress;
        }
    }

    [Fact]
    public void CompareVersionComparesEachNumber()
    {
        Assert.True(SystemBLL.CompareVersion("1.10", "1.9"));
        Assert.False(SystemBLL.CompareVersion("1.9", "1.10"));
        Assert.False(SystemBLL.CompareVersion("1.2", "1.2.0"));
        Assert.False(SystemBLL.CompareVersion("0", "1.0.0.0"));
    }

    [Fact]
    public async Task ForecastGivesHoursAndNightsFromToday()
    {
        // The asserts below require 24 hourly rows per day from midnight today, hourly lists of
        // one length, one daily row per day, and a sunrise-to-sunset span between 8 and 16.5
        // hours.
        RESTResult<BradaRa.Client.Models.Weather.WeatherDTO> result = await WeatherBLL.Forecast(45.2719444, 5.85888888, 7);

        Assert.False(result.IsError, result.Exception?.ToString());
        var weather = result.Result;
        Assert.Equal(7 * 24, weather.Hourly.Times.Count);
        Assert.Equal(DateTime.Today, weather.Hourly.Times[0]);
        Assert.Equal(weather.Hourly.Times.Count, weather.Hourly.CloudCover.Count);
        Assert.Equal(weather.Hourly.Times.Count, weather.Hourly.PrecipitationProbability.Count);
        Assert.Equal(7, weather.Daily.Time.Count);
        for (int i = 0; i < 7; i++)
        {
            Assert.Equal(DateTime.Today.AddDays(i), weather.Daily.Sunset[i].Date);
            Assert.InRange((weather.Daily.Sunset[i] - weather.Daily.Sunrise[i]).TotalHours, 8, 16.5);
        }
        Assert.NotNull(weather.WeatherCurrent.Time);
    }

    [Fact]
    public void ForecastWithoutEveningHoursOrDailyGivesNoNight()
    {
        // Hourly rows of a morning only: no row falls in the night that follows
        List<DateTime> morning = Enumerable.Range(0, 12).Select(h => DateTime.Today.AddHours(h)).ToList();
        // Twelve hourly rows run from midnight to 11:00 and sunset is at 20:00, so no row falls in
        // that evening's night. Every hourly list has the same length as Times.
        WeatherDTO data = new WeatherDTO
        {
            Hourly = new WeatherHourlyDTO
            {
                Times = morning, ApparentTemperature = morning.Select(h => 10.0).ToList(), Precipitation = morning.Select(h => 0.0).ToList(),
                PrecipitationProbability = morning.Select(h => 0.0).ToList(), WeatherCode = morning.Select(h => 0).ToList(), CloudCover = morning.Select(h => 0).ToList(),
                CloudCoverLow = morning.Select(h => 0).ToList(), CloudCoverMid = morning.Select(h => 0).ToList(), CloudCoverHigh = morning.Select(h => 0).ToList()
            },
            HourlyUnits = new WeatherUnitsDTO(),
            Daily = new WeatherDailyDTO { Time = [DateTime.Today], Sunrise = [DateTime.Today.AddHours(7)], Sunset = [DateTime.Today.AddHours(20)] },
            DailyUnits = new WeatherDailyUnitsDTO()
        };
        WeatherDataModel weather = new WeatherDataModel(data);
        Assert.Single(weather.Prevision.Days);
        Assert.Empty(weather.GoodNights);

        // Without the daily section: the hours, no night
        data.Daily = null;
        data.DailyUnits = null;
        // With Daily and DailyUnits null, the model still puts all 12 hours into a first day and
        // finds no night, since no sunset is known.
        weather = new WeatherDataModel(data);
        Assert.Equal(12, weather.Prevision.Days[0].HourDatas.Count);
        Assert.Empty(weather.GoodNights);
    }

    [Fact]
    public void SupportReceivesPackagedLogsAndMail()
    {
        string logs = Directory.CreateDirectory(Path.Combine(_dir, "Logs")).FullName;
        File.WriteAllText(Path.Combine(logs, "BradaRa.log"), "une erreur");

        // The returned Guid names the upload on the server. SendMailBug reuses it so the mail
        // lands in the same folder.
        Guid guid = Telemetry.PackageAndSendLogs(logs);
        Telemetry.SendMailBug(guid, "Description du problème rencontré", "astro@example.org");

        // The server files each upload under SupportFolder in a subfolder named by the Guid: a zip
        // named logs-*.zip holding the log under its own name, and the mail as mail-bug.txt.
        string received = Path.Combine(_server.SupportFolder, guid.ToString());
        using (ZipArchive zip = ZipFile.OpenRead(Directory.GetFiles(received, "logs-*.zip").Single()))
        using (StreamReader reader = new StreamReader(zip.GetEntry("BradaRa.log").Open()))
        {
            Assert.Equal("une erreur", reader.ReadToEnd());
        }
        string mail = File.ReadAllText(Path.Combine(received, "mail-bug.txt"));
        Assert.Contains("astro@example.org", mail);
        Assert.Contains("Description du problème rencontré", mail);
    }

    [Fact]
    public async Task ServicesFailCleanlyWhenTheServerIsDown()
    {
        // With the server stopped, every call below meets a refused connection.
        _server.Stop();

        // The REST calls report the failure through IsError instead of throwing.
        Assert.True((await SystemBLL.GetUpdateInfos()).IsError);
        Assert.True((await SystemBLL.DownloadAndExtractImages(RESTHelper.ServerAddress + "update/files/MediaNGC.zip", _dir)).IsError);
        Assert.True((await WeatherBLL.Forecast(45, 5, 7)).IsError);
        // The support calls of the assistance screen report the failure by an exception, which it shows
        Assert.ThrowsAny<Exception>(() => Telemetry.PackageAndSendLogs(_dir));
    }
}
