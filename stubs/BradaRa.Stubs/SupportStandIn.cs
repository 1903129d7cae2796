// Stand-in for the BradaRa support server: receives the multipart uploads of the client (support/upload: a zip of
// logs or attachments; support/mail: the text of a bug, a request or a telemetry sending) and stores each one under
// its folder, in a sub-folder named by the Guid of the sending.

using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;

namespace BradaRa.Stubs;

public sealed class SupportStandIn
{
    public SupportStandIn(string folder)
    {
        Folder = folder;
    }

    public string Folder { get; }

    public void Receive(HttpListenerContext context, bool mail)
    {
        Dictionary<string, (string Filename, byte[] Data)> form = ReadForm(context.Request);
        string guid = Guid.Parse(Encoding.UTF8.GetString(form["guid"].Data)).ToString();
        string type = Encoding.UTF8.GetString(form["type"].Data);
        string folder = Path.Combine(Folder, guid);
        Directory.CreateDirectory(folder);

        string file;
        if (mail)
        {
            file = Path.Combine(folder, "mail-" + type + ".txt");
            File.WriteAllText(file, "Type : " + type + "\r\nEmail : " + Encoding.UTF8.GetString(form["email"].Data) + "\r\n\r\n" + Encoding.UTF8.GetString(form["description"].Data));
        }
        else
        {
            file = Path.Combine(folder, type + "-" + Path.GetFileName(form["file"].Filename));
            File.WriteAllBytes(file, form["file"].Data);
        }
        Console.WriteLine("Support : " + file);
        StandInServer.Reply(context.Response, 200, "text/plain", guid);
    }

    /// <summary>
    /// Parts of a multipart/form-data body, by name
    /// </summary>
    private static Dictionary<string, (string Filename, byte[] Data)> ReadForm(HttpListenerRequest request)
    {
        string boundary = MediaTypeHeaderValue.Parse(request.ContentType).Parameters.First(p => p.Name == "boundary").Value.Trim('"');
        byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
        using MemoryStream memory = new MemoryStream();
        memory.Write(Encoding.ASCII.GetBytes("\r\n"));
        request.InputStream.CopyTo(memory);
        byte[] body = memory.ToArray();

        Dictionary<string, (string, byte[])> parts = new();
        int start = body.AsSpan().IndexOf(delimiter) + delimiter.Length;
        while (true)
        {
            int length = body.AsSpan(start).IndexOf(delimiter);
            if (length < 0)
                break;
            ReadOnlySpan<byte> part = body.AsSpan(start, length);
            int headersEnd = part.IndexOf("\r\n\r\n"u8);
            string headers = Encoding.UTF8.GetString(part.Slice(0, headersEnd));
            string name = Regex.Match(headers, "\\bname=\"?([^\";\r\n]*)").Groups[1].Value;
            Match filename = Regex.Match(headers, "filename=\"?([^\";\r\n]*)");
            parts[name] = (filename.Success ? filename.Groups[1].Value : null, part.Slice(headersEnd + 4).ToArray());
            start += length + delimiter.Length;
        }
        return parts;
    }
}
