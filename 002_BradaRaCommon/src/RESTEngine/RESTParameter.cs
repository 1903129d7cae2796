using System;
using System.IO.Compression;
using System.Net.Http;
using System.Runtime.Serialization.Json;

namespace BradaRa.Common.RESTEngine
{
    /// <summary>
    /// Each subclass sets its own kind. None marks a parameter whose kind was never set.
    /// </summary>
    public enum RESTPartTypes
    {
        None = 0,
        Text = 1,
        File = 2,
    }

    public enum RESTSecurityTypes
    {
        None = 0,
        BasicAuth = 1,
        BearerToken = 2,
        ApiKeyHeader = 3,
        ApiKeyQuery = 4,
    }

    /// <summary>
    /// Base abstract definition for multipart parameter.
    /// </summary>
    public abstract class RESTParameter
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="paramName">Parameter name.</param>
        public RESTParameter(string paramName)
        {
            // Subclass constructors overwrite this after the base constructor runs.
            Type=RESTPartTypes.None;
            // Null is rejected only here. The public setter still accepts null later.
            ParamName=paramName??throw new ArgumentNullException(nameof(paramName));
        }

        /// <summary>
        /// Parameter name.
        /// </summary>
        public string ParamName { get;set; }

        /// <summary>
        /// Type of the parameter.
        /// </summary>
        public RESTPartTypes Type { get; protected set; }
    }
    /// <summary>
    /// Text based multi-part parameter. Could be XML, JSON or even plain text.
    /// </summary>
    public sealed class RESTText : RESTParameter
    {
        /// <summary>
        /// Content and content type must both be non-null, but empty strings are accepted.
        /// </summary>
        public RESTText(string content,string contentType,string paramName) : base(paramName)
        {
            Type=RESTPartTypes.Text;
            Content=content??throw new ArgumentNullException(nameof(content));
            ContentType=contentType??throw new ArgumentNullException(nameof(contentType));
        }

        /// <summary>
        /// Content of your simple text parameter.
        /// </summary>
        public string Content { get; private set; }

        /// <summary>
        /// Content type of the parameter.
        /// </summary>
        public string ContentType { get; private set; }
    }
}
