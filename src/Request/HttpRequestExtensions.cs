/*
 * Fluent helpers for building an HttpRequest: adding, replacing and checking headers, and setting
 * the body. Every method changes the request in place and returns it. The single-value AddHeader
 * is the core: the collection and dictionary overloads feed it one value at a time. SetHeader
 * either swaps in the stored collection or falls back to AddHeader. The body helpers encode a
 * string to bytes and record the media type and charset name in a RequestContent, with UTF-8 as
 * the default.
 */
using System.Collections.Generic;
using System.Text;

namespace Telrania.Http.Request
{
    public static class HttpRequestExtensions
    {
        private static readonly Encoding DefaultEncoding = Encoding.UTF8;

        public static HttpRequest AddHeaders(
            this HttpRequest httpRequest,
            IDictionary<string, ICollection<string>> headers)
        {
            foreach (var header in headers)
            {
                // Values are appended after any existing ones for the same name, one at a time
                // through the single-value overload.
                httpRequest.AddHeader(header.Key, header.Value);
            }

            return httpRequest;
        }

        public static HttpRequest AddHeaders(
            this HttpRequest httpRequest,
            IDictionary<string, string> headers)
        {
            foreach (var header in headers)
            {
                httpRequest.AddHeader(header.Key, header.Value);
            }

            return httpRequest;
        }

        public static HttpRequest AddHeader(
            this HttpRequest httpRequest,
            string headerName,
            string headerValue)
        {
            // Lookup is an exact key match, because ContainsHeader uses the dictionary's own
            // comparison.
            if (httpRequest.ContainsHeader(headerName))
            {
                // An existing name gets the value appended, so adding "a" then "b" gives [a, b];
                // duplicates are kept.
                httpRequest.Headers[headerName].Add(headerValue);
            }
            else
            {
                // A new name gets a fresh List, which later calls can extend.
                httpRequest.Headers[headerName] = new List<string> {headerValue};
            }

            return httpRequest;
        }

        public static HttpRequest AddHeader(
            this HttpRequest httpRequest,
            string headerName,
            ICollection<string> headerValue)
        {
            // An empty collection adds nothing, so no entry is created for a new name.
            foreach (var value in headerValue)
            {
                httpRequest.AddHeader(headerName, value);
            }

            return httpRequest;
        }

        public static HttpRequest SetHeader(
            this HttpRequest httpRequest,
            string headerName,
            string headerValue)
        {
            // Wraps the value in a new one-element list and delegates to the collection overload.
            httpRequest.SetHeader(headerName, new List<string> {headerValue});

            return httpRequest;
        }

        public static HttpRequest SetHeader(
            this HttpRequest httpRequest,
            string headerName,
            ICollection<string> headerValue)
        {
            if (httpRequest.ContainsHeader(headerName))
            {
                // For an existing name, the caller's collection itself is stored in place of the
                // old values, and later AddHeader calls on that name add to that same collection.
                httpRequest.Headers[headerName] = headerValue;
            }
            else
            {
                // For a new name, the values are copied through AddHeader into a fresh list, so an
                // empty collection leaves the header absent.
                httpRequest.AddHeader(headerName, headerValue);
            }

            return httpRequest;
        }

        public static bool ContainsHeader(
            this HttpRequest httpRequest,
            string headerName)
        {
            return httpRequest.Headers.ContainsKey(headerName);
        }

        public static HttpRequest WithContent(this HttpRequest httpRequest, RequestContent content)
        {
            httpRequest.Content = content;

            return httpRequest;
        }

        public static HttpRequest WithStringContent(
            this HttpRequest httpRequest,
            string content,
            Encoding encoding,
            string mediaType)
        {
            // The charset recorded is the encoding's WebName, such as "utf-8" for UTF-8, so it
            // matches the bytes produced here.
            var bytes = encoding.GetBytes(content);

            httpRequest.Content = new RequestContent(bytes, mediaType, encoding.WebName);

            return httpRequest;
        }

        public static HttpRequest WithStringContent(
            this HttpRequest httpRequest,
            string content,
            string mediaType)
        {
            return httpRequest.WithStringContent(content, DefaultEncoding, mediaType);
        }

        /// <summary>
        /// This and the helpers below all use UTF-8 and differ only in the fixed media type they
        /// pass on.
        /// </summary>
        public static HttpRequest WithTextContent(this HttpRequest httpRequest, string text)
        {
            return httpRequest.WithStringContent(text, DefaultEncoding, "text/plain");
        }
        
        public static HttpRequest WithJsonContent(this HttpRequest httpRequest, string jsonContent)
        {
            return httpRequest.WithStringContent(jsonContent, DefaultEncoding, "application/json");
        }

        public static HttpRequest WithFormUrlEncodedContent(this HttpRequest httpRequest, string formUrlEncodedContent)
        {
            return httpRequest.WithStringContent(
                formUrlEncodedContent,
                DefaultEncoding,
                "application/x-www-form-urlencoded");
        }
    }
}
