/*
 * Envelope for a REST call result, carrying the body text and HTTP status. IsError is true exactly
 * when Exception is set, and the generic form adds a typed body.
 */
using System;
using System.Net;

namespace BradaRa.Common.RESTEngine
{
    /// <summary>
    /// Result full envelop (with status code)
    /// </summary>
    public class RESTResult
    {
        public RESTResult()
        {
        }
        public RESTResult(Exception except)
        {
            Exception=except;
        }

        public Exception Exception { get; set; }

        public bool IsError => Exception!=null;

        public string Result { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// Result envelop with a type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public sealed class RESTResult<T> : RESTResult
    {
        public RESTResult()
        {
        }
        public RESTResult(Exception ex)
        {
            Exception=ex;
        }

        public RESTResult(T result)
        {
            Result=result;
        }
        /// <summary>
        /// This hides the base string Result, so code holding the object as a plain RESTResult sees
        /// that base value, not this one.
        /// </summary>
        public new T Result { get; set; }
    }
}
