/*
 * Fluent helpers that append common headers to a request and return the same request for chaining.
 * They add values rather than replace them, so calling WithNoCache and then WithNoStore gives
 * Cache-Control two values.
 */
using Telrania.Http.Request;

namespace Telrania.Http.Extensions
{
    public static class HttpRequestHeadersExtension
    {
        public static HttpRequest WithNoCache(this HttpRequest request)
        {
            request.AddHeader("Cache-Control", "no-cache");
            return request;
        }

        public static HttpRequest WithNoStore(this HttpRequest request)
        {
            request.AddHeader("Cache-Control", "no-store");
            return request;
        }

        public static HttpRequest WithUserAgent(this HttpRequest request, string userAgent)
        {
            request.AddHeader("User-Agent", userAgent);
            return request;
        }
    }
}
