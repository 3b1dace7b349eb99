/*
 * Metronome event for a call whose inner service threw; it carries the thrown exception along with
 * the shared URL, start time and latency.
 */
using System;

namespace Telrania.Http.Metronome.Events
{
    public class HttpCallFailed : HttpCallBase
    {
        public Exception Exception { get; }

        public HttpCallFailed(
            string url,
            DateTime startTimeUtc,
            long latencyMs,
            Exception exception)
            : base(url, startTimeUtc, latencyMs)
        {
            Exception = exception;
        }
    }
}
