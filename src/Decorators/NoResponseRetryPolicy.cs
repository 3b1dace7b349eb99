/*
 * Retry policy that never retries a received response and retries a NoResponseException until the
 * attempt limit. With the defaults that gives up to 3 retries, waiting 100, 200 and then 400 ms.
 */
using System;
using Telrania.Http.Exceptions;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    public sealed class NoResponseRetryPolicy : ProgressiveDelayRetryPolicy
    {
        private const int DefaultMaxRetryAttemptsCount = 3;
        private const int DefaultDelayBaselineMs = 100;

        public NoResponseRetryPolicy(
            int maxRetryAttemptsCount = DefaultMaxRetryAttemptsCount,
            int delayBaselineMs = DefaultDelayBaselineMs) : base(maxRetryAttemptsCount, delayBaselineMs)
        {
        }

        public override bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex) => false;

        /// <summary>
        /// Any other exception type returns false, so the retry decorator rethrows it at once, even
        /// before the limit.
        /// </summary>
        public override bool ShouldRetryOnException(Exception exception, int attemptIndex) =>
            !IsAttemptsLimitReached(attemptIndex) && exception is NoResponseException;
    }
}
