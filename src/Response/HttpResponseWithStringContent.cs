/*
 * A response whose body has already been read into a string, held with the status code, request
 * and headers. A null body is stored as the empty string, so Content is never null.
 */
using System.Collections.Generic;
using Telrania.Http.Request;

namespace Telrania.Http.Response
{
    public class HttpResponseWithStringContent : HttpResponse
    {
        public HttpResponseWithStringContent(
            int statusCode,
            HttpRequest request,
            IDictionary<string, ICollection<string>> headers,
            string content):base(statusCode, request, headers)
        {
            Content = content ?? string.Empty;
        }

        public string Content { get; }
    }
}
