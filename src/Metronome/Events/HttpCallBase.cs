using System;
using Psf.Metronome.Abstractions;

namespace Telrania.Http.Metronome.Events
{
    /// <summary>
    /// Common fields for the call events sent to the monitoring service; SdkVersion always reports
    /// the constant below.
    /// </summary>
    public abstract class HttpCallBase : IMetronomeEvent
    {
        public const string SdkVersionValue = "2.1.0";

        public string SdkName => "Telrania.Http";

        public string SdkVersion => SdkVersionValue;

        public string Url { get; }

        public DateTime StartTimeUtc { get; }

        /// <summary>
        /// Stopwatch time from the start of the call until it returned or threw.
        /// </summary>
        public long LatencyMs { get; }

        protected HttpCallBase(string url, DateTime startTimeUtc, long latencyMs)
        {
            Url = url;
            StartTimeUtc = startTimeUtc;
            LatencyMs = latencyMs;
        }
    }
}
