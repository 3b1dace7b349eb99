/*
 * Describes an outgoing request. Method and URL are fixed at construction, the header map starts
 * empty and stays mutable, and body and timeout are settable. Each header name maps to a
 * collection of values.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Telrania.Http.Request
{
    public class HttpRequest
    {
        public HttpRequest(HttpMethod method, string url)
        {
            HttpMethod = method;
            Url = url;
            // The dictionary uses default ordinal comparison, so header names differing only in
            // case are kept as separate entries.
            Headers = new Dictionary<string, ICollection<string>>();
        }

        public HttpMethod HttpMethod { get; }

        public IDictionary<string, ICollection<string>> Headers { get; }

        public string Url { get; }

        public RequestContent Content { get; set; }

        public TimeSpan Timeout { get; set; }
    }
}
