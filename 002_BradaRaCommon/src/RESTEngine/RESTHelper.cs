using System;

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
        public RESTHelper(string userAgentName,string userAgentVersion)
        {
            UserAgentName=userAgentName;
            UserAgentVersion=userAgentVersion;
            Security=new RESTSecurity();
            TimeoutRest=TimeSpan.FromSeconds(30);
            TimeoutDownload=TimeSpan.FromMinutes(30);
        }

        public event ProgressChangedHandler ProgressChanged;

        public RESTSecurity Security { get; set; }

        public TimeSpan TimeoutDownload { get; set; }

        public TimeSpan TimeoutRest { get; set; }

        public string UserAgentName { get; set; }

        public string UserAgentVersion { get; set; }
    }
}
