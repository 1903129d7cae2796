/*
 * Holds the list of parts for a multipart request, starting empty so parts can be added straight
 * away.
 */
using System.Collections.Generic;

namespace BradaRa.Common.RESTEngine
{
    /// <summary>
    /// Helper for Multiform
    /// </summary>
    public sealed class RESTMultiform
    {
        public RESTMultiform()
        {
            Parts=new List<RESTParameter>();
        }

        public List<RESTParameter> Parts { get;set; }
    }
}
