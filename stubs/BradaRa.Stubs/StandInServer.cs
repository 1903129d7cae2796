// Stand-in for the BradaRa servers (update/media server, Open-Meteo forecast API, support upload): one local HTTP
// server that the client reaches through the "ServerAddress" key of its App.config. It serves, under its prefix:
//   update/definition, update/files/<name>   (UpdateStandIn)
//   v1/forecast                              (ForecastStandIn)
//   support/upload, support/mail             (SupportStandIn)

using System.Net;
using System.Text;

namespace BradaRa.Stubs;

public sealed class StandInServer
{
    private HttpListener _listener;
    private readonly UpdateStandIn _update;
    private readonly SupportStandIn _support;

    /// <param name="dataFolder">Folder of the files it holds (Database.db, Medias) and of the support uploads</param>
    public StandInServer(string dataFolder)
    {
        DataFolder = dataFolder;
        _update = new UpdateStandIn(dataFolder);
        _support = new SupportStandIn(Path.Combine(dataFolder, "Support"));
    }

    public string DataFolder { get; }

    public string SupportFolder => _support.Folder;

    /// <summary>
    /// Prepares the files it holds and listens on the prefix (e.g. http://127.0.0.1:5180/)
    /// </summary>
    public void Start(string prefix)
    {
        _update.Prepare();
        _listener = new HttpListener();
        _listener.Prefixes.Add(prefix);
        _listener.Start();
        Task.Run(Listen);
    }

    public void Stop()
    {
        _listener?.Close();
        _listener = null;
    }

    private async Task Listen()
    {
        HttpListener listener = _listener;
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerResponse response = context.Response;
        try
        {
            string path = context.Request.Url.AbsolutePath.Trim('/');
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url}");
            if (path == "update/definition")
                _update.Definition(context);
            else if (path.StartsWith("update/files/"))
                _update.File(context, path.Substring("update/files/".Length));
            else if (path == "v1/forecast")
                ForecastStandIn.Forecast(context);
            else if (path == "support/upload" || path == "support/mail")
                _support.Receive(context, path == "support/mail");
            else
                Reply(response, 404, "text/plain", "Not found");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex);
            Reply(response, 500, "text/plain", ex.Message);
        }
        finally
        {
            response.Close();
        }
    }

    internal static void Reply(HttpListenerResponse response, int status, string contentType, string text)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        response.StatusCode = status;
        response.ContentType = contentType + "; charset=utf-8";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
    }
}
