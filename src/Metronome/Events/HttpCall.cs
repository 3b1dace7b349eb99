/*
 * Metronome event for a call that returned a response; it adds the HTTP status code to the URL,
 * start time and latency held by HttpCallBase.
 */
using System;

namespace Telrania.Http.Metronome.Events
{
    public class HttpCall : HttpCallBase
    {
        public int StatusCode { get; }

        public HttpCall(string url, DateTime startTimeUtc, long latencyMs, int statusCode)
            : base(url, startTimeUtc, latencyMs)
        {
            StatusCode = statusCode;
        }
    }
}
