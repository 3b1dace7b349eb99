/*
 * Retry policy for server errors: status codes 500 to 599 are retried until the attempt limit, and
 * exceptions never are. The defaults allow 3 retries waiting 500, 1000 and 2000 ms. After the last
 * retry the 5xx response itself is returned to the caller.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    public sealed class ServerErrorsRetryPolicy : ProgressiveDelayRetryPolicy
    {
        private const int DefaultMaxRetryAttemptsCount = 3;
        private const int DefaultDelayBaselineMs = 500;

        public ServerErrorsRetryPolicy(
            int maxRetryAttemptsCount = DefaultMaxRetryAttemptsCount,
            int delayBaselineMs = DefaultDelayBaselineMs) : base(maxRetryAttemptsCount, delayBaselineMs)
        {
        }

        public override bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex) =>
            !IsAttemptsLimitReached(attemptIndex) && response.StatusCode > 499 && response.StatusCode < 600;

        public override bool ShouldRetryOnException(Exception exception, int attemptIndex) => false;
    }
}
