/*
 * Base for retry policies whose wait doubles after each attempt and whose retries are capped.
 * Subclasses decide which responses or exceptions earn a retry, usually by calling
 * IsAttemptsLimitReached.
 */
using System;
using Telrania.Http.Response;

namespace Telrania.Http.Decorators
{
    public abstract class ProgressiveDelayRetryPolicy : IRequestRetryPolicy
    {
        private readonly int _delayBaselineMs;
        private readonly int _maxRetryAttemptsCount;

        public ProgressiveDelayRetryPolicy(int maxRetryAttemptsCount, int delayBaselineMs)
        {
            _maxRetryAttemptsCount = maxRetryAttemptsCount;
            _delayBaselineMs = delayBaselineMs;
        }

        /// <summary>
        /// The left shift doubles the wait per attempt: a baseline of 500 gives 500, 1000 and 2000
        /// ms for indexes 0, 1 and 2.
        /// </summary>
        public virtual int GetNextRetryDelayMs(int attemptIndex) => _delayBaselineMs << attemptIndex;

        /// <summary>
        /// With a maximum of 3, indexes 0 to 2 may retry and index 3 stops, so the call runs at
        /// most four times.
        /// </summary>
        public bool IsAttemptsLimitReached(int attemptIndex) => attemptIndex >= _maxRetryAttemptsCount;

        public abstract bool ShouldRetryOnResponse(HttpResponse response, int attemptIndex);

        public abstract bool ShouldRetryOnException(Exception exception, int attemptIndex);
    }
}
