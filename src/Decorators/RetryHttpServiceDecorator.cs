/*
 * Wraps an IHttpService and repeats a request while an IRequestRetryPolicy asks for it. Both
 * public methods capture the request and token in a lambda and pass it to SendWithRetryPolicy.
 * That method loops: it runs the call and returns the response, or rethrows the exception, unless
 * the policy wants another try. It then waits the policy's delay and raises the attempt index it
 * passes to the policy. Disposing makes the next pass of the loop throw and disposes the inner
 * service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Psf.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    public class RetryHttpServiceDecorator : IHttpService
    {
        private readonly IHttpService _httpService;
        private readonly IRequestRetryPolicy _retryPolicy;
        private bool _disposed;

        public RetryHttpServiceDecorator(IHttpService httpService, IRequestRetryPolicy retryPolicy)
        {
            _retryPolicy = retryPolicy ?? throw new ArgumentNullException(nameof(retryPolicy));
            _httpService = httpService ?? throw new ArgumentNullException(nameof(httpService));
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            return SendWithRetryPolicy(
                () => _httpService.GetStringResponseAsync(request, cancellationToken),
                cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return SendWithRetryPolicy(
                () => _httpService.SendRequestAsync(request, cancellationToken),
                cancellationToken);
        }

        private async Task<T> SendWithRetryPolicy<T>(
            Func<Task<T>> requestAction,
            CancellationToken token) where T : HttpResponse
        {
            var attemptIndex = 0;

            while (true)
            {
                // Checked before every attempt, so disposal during a delay ends the loop with
                // ObjectDisposedException instead of sending another request.
                if (_disposed)
                {
                    throw new ObjectDisposedException("The current instance has already been disposed.");
                }

                try
                {
                    var response = await requestAction().ConfigureAwaitSafe();

                    // When the policy asks for a retry, this response is discarded and control
                    // falls through to the delay below.
                    if (!_retryPolicy.ShouldRetryOnResponse(response, attemptIndex))
                    {
                        return response;
                    }
                }
                catch (Exception exception)
                {
                    // The index passed is that of the attempt that just failed, counting from 0.
                    if (!_retryPolicy.ShouldRetryOnException(exception, attemptIndex))
                    {
                        throw;
                    }
                }

                var delayMs = _retryPolicy.GetNextRetryDelayMs(attemptIndex);
                // A zero or negative delay retries immediately.
                if (delayMs > 0)
                {
                    // The token is handed to the delay; any exception thrown here is outside the
                    // try, so the policy never sees it.
                    await PlatformTask.Delay(delayMs, token).ConfigureAwaitSafe();
                }

                ++attemptIndex;
            }
        }

        public void Dispose()
        {
            // Repeated Dispose calls do nothing after the first.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _httpService?.Dispose();
        }
    }
}
