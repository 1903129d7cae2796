#region

using System;
using System.IO;
using System.IO.Compression;
using BradaRa.Common.RESTEngine;

#endregion

namespace BradaRa.Client.Models;

/// <summary>
/// Support service : packages of logs or attachments and the mails of bugs, requests and telemetry
/// </summary>
public static class Telemetry
{
    private static readonly RESTHelper _service = new RESTHelper("BradaRa", typeof(Telemetry).Assembly.GetName().Version.ToString());

    #region Public methods

    /// <summary>
    /// Zip of the evolution's attachments sent to the support, identified by the returned Guid
    /// </summary>
    public static Guid PackageAndSendEvols(string path)
    {
        return PackageAndSend(path, "evols");
    }

    /// <summary>
    /// Zip of the logs (and copy of the database) sent to the support, identified by the returned Guid
    /// </summary>
    public static Guid PackageAndSendLogs(string path)
    {
        return PackageAndSend(path, "logs");
    }

    public static void SendMailBug(Guid guid, string description, string email)
    {
        SendMail(guid, "bug", description, email);
    }

    public static void SendMailEvol(Guid guid, string description, string email)
    {
        SendMail(guid, "evol", description, email);
    }

    public static void SendMailTelemetry(Guid guid, string email)
    {
        SendMail(guid, "telemetry", null, email);
    }

    #endregion

    #region Private methods

    private static void Check(RESTResult result)
    {
        if (result.IsError)
        {
            throw result.Exception;
        }
    }

    private static Guid PackageAndSend(string path, string type)
    {
        Guid guid = Guid.NewGuid();
        string zip = Path.Combine(Path.GetTempPath(), guid + ".zip");
        try
        {
            ZipFile.CreateFromDirectory(path, zip);

            RESTMultiform form = new RESTMultiform();
            form.Parts.Add(new RESTText(guid.ToString(), "text/plain", "guid"));
            form.Parts.Add(new RESTText(type, "text/plain", "type"));
            form.Parts.Add(new RESTFile(zip, "file"));
            Check(_service.PostAsync(RESTHelper.ServerAddress + "support/upload", form).GetAwaiter().GetResult());
        }
        finally
        {
            File.Delete(zip);
        }
        return guid;
    }

    private static void SendMail(Guid guid, string type, string description, string email)
    {
        RESTMultiform form = new RESTMultiform();
        form.Parts.Add(new RESTText(guid.ToString(), "text/plain", "guid"));
        form.Parts.Add(new RESTText(type, "text/plain", "type"));
        form.Parts.Add(new RESTText(email ?? "", "text/plain", "email"));
        form.Parts.Add(new RESTText(description ?? "", "text/plain", "description"));
        Check(_service.PostAsync(RESTHelper.ServerAddress + "support/mail", form).GetAwaiter().GetResult());
    }

    #endregion
}
