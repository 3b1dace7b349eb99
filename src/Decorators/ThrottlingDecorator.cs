/*
 * Caps how many calls run at once through the wrapped service. One semaphore is shared by both
 * send methods, so string calls and content calls count against the same limit. Each call takes a
 * slot, runs the inner call and gives the slot back however the call ends.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Psf.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    /// <summary>
    /// Lets at most maxRequestCount calls run at once; a further call waits for a free slot, and its
    /// token cancels that wait.
    /// </summary>
    public class ThrottlingDecorator : IHttpService
    {
        private readonly IHttpService _service;
        private readonly SemaphoreSlim _slots;

        public ThrottlingDecorator(IHttpService service, int maxRequestCount)
        {
            _service = service;
            _slots = new SemaphoreSlim(maxRequestCount);
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            return Throttle(_service.GetStringResponseAsync, request, cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Throttle(_service.SendRequestAsync, request, cancellationToken);
        }

        private async Task<T> Throttle<T>(
            Func<HttpRequest, CancellationToken, Task<T>> sendAsync,
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            // The wait sits outside the try so that a cancelled wait, which throws before a slot
            // is taken, never releases a slot it does not hold.
            await _slots.WaitAsync(cancellationToken).ConfigureAwaitSafe();
            try
            {
                // For SendRequestAsync the slot is freed when the inner task completes, before the
                // caller reads or disposes the returned response.
                return await sendAsync(request, cancellationToken).ConfigureAwaitSafe();
            }
            finally
            {
                _slots.Release();
            }
        }

        public void Dispose() => _service.Dispose();
    }
}
