/*
 * Sends GET, download and multipart POST requests through one HttpClient shared by all instances,
 * each request carrying the instance's user-agent header. The client's own timeout is disabled, so
 * each call limits itself with a CancellationTokenSource built from TimeoutRest or
 * TimeoutDownload. Errors are caught and returned as a RESTResult rather than thrown: a
 * non-success status becomes an HttpRequestException built by Failed. Downloads stream the body to
 * disk and raise ProgressChanged after every chunk.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;

namespace BradaRa.Common.RESTEngine
{
    /// <summary>
    /// Progress of a download (total size when known, bytes received, percentage when the size is known).
    /// </summary>
    public delegate void ProgressChangedHandler(long? totalFileSize, long totalBytesDownloaded, double? progressPercentage);

    /// <summary>
    /// Security applied to the REST calls
    /// </summary>
    public sealed class RESTSecurity
    {
        public RESTSecurity()
        {
            Type=RESTSecurityTypes.None;
        }

        public RESTSecurityTypes Type { get; set; }
    }

    /// <summary>
    /// Helper for the REST calls of a service
    /// </summary>
    public sealed class RESTHelper
    {
        /// <summary>
        /// A single static client for every instance reuses its connections; its infinite timeout
        /// leaves the per-call token as the only limit.
        /// </summary>
        private static readonly HttpClient _client=new HttpClient() { Timeout=Timeout.InfiniteTimeSpan };

        private static string _serverAddress;

        public RESTHelper(string userAgentName,string userAgentVersion)
        {
            UserAgentName=userAgentName;
            UserAgentVersion=userAgentVersion;
            Security=new RESTSecurity();
            // Plain REST calls get a short default limit; downloads and uploads use the longer
            // TimeoutDownload.
            TimeoutRest=TimeSpan.FromSeconds(30);
            TimeoutDownload=TimeSpan.FromMinutes(30);
        }

        public event ProgressChangedHandler ProgressChanged;

        public RESTSecurity Security { get; set; }

        public TimeSpan TimeoutDownload { get; set; }

        public TimeSpan TimeoutRest { get; set; }

        public string UserAgentName { get; set; }

        public string UserAgentVersion { get; set; }

        /// <summary>
        /// Base address of the servers (update/media, forecast, support) : key "ServerAddress" of the application's config.
        /// </summary>
        public static string ServerAddress
        {
            // Read once from the config key, then cached; assigning null makes the next read take
            // it again from the config or the fallback.
            get { return _serverAddress??=ConfigurationManager.AppSettings["ServerAddress"]??"http://127.0.0.1:5180/"; }
            set { _serverAddress=value; }
        }

        #region Public methods

        /// <summary>
        /// Download of a file, reporting its progress
        /// </summary>
        public async Task<RESTResult> DownloadAsync(string url,string filename)
        {
            try
            {
                using CancellationTokenSource timeout=new CancellationTokenSource(TimeoutDownload);
                using HttpResponseMessage response=await SendAsync(new HttpRequestMessage(HttpMethod.Get,url),HttpCompletionOption.ResponseHeadersRead,timeout.Token);
                if(!response.IsSuccessStatusCode)
                    return Failed(response);

                // ContentLength is null when the server sends no length, in which case the
                // percentage stays null.
                long? total=response.Content.Headers.ContentLength;
                long received=0;
                // An 81920-byte buffer makes each ReadAsync return at most that much per loop, so
                // progress is reported once per chunk.
                byte[] buffer=new byte[81920];
                using(Stream source=await response.Content.ReadAsStreamAsync(timeout.Token))
                using(FileStream target=File.Create(filename))
                {
                    int read;
                    while((read=await source.ReadAsync(buffer,timeout.Token))>0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0,read),timeout.Token);
                        received+=read;
                        // With a total of 200000 bytes and 81920 received, the percentage is
                        // 81920*100/200000 = 40.96; an unknown or zero total gives null.
                        ProgressChanged?.Invoke(total,received,total>0 ? Math.Round((double)received*100/total.Value,2) : null);
                    }
                }
                // A successful download leaves Result unset; the file itself is the output.
                return new RESTResult() { StatusCode=response.StatusCode };
            }
            catch(Exception ex)
            {
                // A cancelled token from the timeout also ends up here, as the caught exception,
                // rather than propagating to the caller.
                return new RESTResult(ex);
            }
        }

        /// <summary>
        /// GET of a JSON content
        /// </summary>
        public async Task<RESTResult<T>> GetAsync<T>(string url)
        {
            try
            {
                using CancellationTokenSource timeout=new CancellationTokenSource(TimeoutRest);
                using HttpResponseMessage response=await SendAsync(new HttpRequestMessage(HttpMethod.Get,url),HttpCompletionOption.ResponseContentRead,timeout.Token);
                if(!response.IsSuccessStatusCode)
                    return new RESTResult<T>(Failed(response).Exception) { StatusCode=response.StatusCode };

                using Stream stream=await response.Content.ReadAsStreamAsync(timeout.Token);
                // The body must be JSON matching the data contract of T; a mismatch throws and is
                // returned by the catch below.
                return new RESTResult<T>((T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream)) { StatusCode=response.StatusCode };
            }
            catch(Exception ex)
            {
                return new RESTResult<T>(ex);
            }
        }

        /// <summary>
        /// POST of a multipart form (texts and files)
        /// </summary>
        public async Task<RESTResult> PostAsync(string url,RESTMultiform form)
        {
            try
            {
                using MultipartFormDataContent content=new MultipartFormDataContent();
                foreach(RESTParameter part in form.Parts)
                {
                    // File parts keep only the file name of their path; parts that are neither
                    // RESTFile nor RESTText are skipped.
                    if(part is RESTFile file)
                        content.Add(file.Content,file.ParamName,Path.GetFileName(file.Filename));
                    else if(part is RESTText text)
                        content.Add(new StringContent(text.Content,System.Text.Encoding.UTF8,text.ContentType),text.ParamName);
                }

                using CancellationTokenSource timeout=new CancellationTokenSource(TimeoutDownload);
                using HttpResponseMessage response=await SendAsync(new HttpRequestMessage(HttpMethod.Post,url) { Content=content },HttpCompletionOption.ResponseContentRead,timeout.Token);
                if(!response.IsSuccessStatusCode)
                    return Failed(response);

                // On success the response body is returned as text in Result.
                return new RESTResult() { StatusCode=response.StatusCode,Result=await response.Content.ReadAsStringAsync(timeout.Token) };
            }
            catch(Exception ex)
            {
                return new RESTResult(ex);
            }
        }

        #endregion

        #region Private methods

        private static RESTResult Failed(HttpResponseMessage response)
        {
            // The message reads as status number, reason phrase and request address, for example
            // "404 Not Found : " followed by the URI.
            return new RESTResult(new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase} : {response.RequestMessage.RequestUri}",null,response.StatusCode)) { StatusCode=response.StatusCode };
        }

        private Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,HttpCompletionOption completion,CancellationToken token)
        {
            // Each call passes a new request, so the user-agent product is added once per request.
            request.Headers.UserAgent.Add(new ProductInfoHeaderValue(UserAgentName,UserAgentVersion));
            return _client.SendAsync(request,completion,token);
        }

        #endregion
    }
}
