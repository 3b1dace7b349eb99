/*
 * Command-line example that builds a service allowing four calls at once, retrying network errors
 * and server errors, and logging each call's time to the console. It GETs the URL in the first
 * argument and, if a second argument is given, POSTs it as JSON to the same URL. Each response is
 * printed as method, status and Content-Type values, then the body. The using block disposes the
 * service after both calls.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Decorators;
using Telrania.Http.Extensions;
using Telrania.Http.Request;

namespace Telrania.Http.Example
{
    /// <summary>
    /// Usage: Example URL [JSON]. GETs the URL and, given JSON, also POSTs it there.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            using (var service = new HttpServiceBuilder()
                .ThrottleRequests(4)
                .RetryOnNetworkErrors()
                .RetryOn500()
                .TrackRequestsTime(new ConsoleTimeLogger())
                .Build())
            {
                // With no arguments, args[0] throws IndexOutOfRangeException before any request is
                // sent.
                await SendAsync(service, new HttpRequest(HttpMethod.Get, args[0]).WithNoCache().WithUserAgent("Example"));

                if (args.Length > 1)
                {
                    await SendAsync(service, new HttpRequest(HttpMethod.Post, args[0]).WithJsonContent(args[1]));
                }
            }
        }

        private static async Task SendAsync(IHttpService service, HttpRequest request)
        {
            var response = await service.GetStringResponseAsync(request, CancellationToken.None);
            response.TryGetHeader("Content-Type", out var contentType);

            Console.WriteLine($"{request.HttpMethod} {response.StatusCode} {string.Join(", ", contentType ?? new string[0])}");
            Console.WriteLine(response.Content);
        }

        private class ConsoleTimeLogger : ITimeTrackingLogger
        {
            public void LogRequestTime(HttpRequest request, long elapsedMs) =>
                Console.WriteLine($"{request.HttpMethod} {request.Url} took {elapsedMs} ms");
        }
    }
}
