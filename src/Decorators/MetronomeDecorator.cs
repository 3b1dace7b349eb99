/*
 * Wraps another IHttpService so that each call through GetStringResponseAsync or SendRequestAsync
 * is timed and reported to MetronomeManager. Both public methods hand the inner service's method
 * to Execute. Execute records a UTC start time, starts a stopwatch and awaits the inner call. On
 * success it publishes an HttpCall with the status code; on failure it publishes an HttpCallFailed
 * with the exception. The response or exception reaches the caller unchanged.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Metronome.Events;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Psf.Metronome.Abstractions;
using Psf.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    internal class MetronomeDecorator : IHttpService
    {
        private readonly IHttpService _service;

        public MetronomeDecorator(IHttpService service)
        {
            _service = service;
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            return Execute(_service.GetStringResponseAsync, request, cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Execute(_service.SendRequestAsync, request, cancellationToken);
        }

        private async Task<T> Execute<T>(
            Func<HttpRequest, CancellationToken, Task<T>> sendAsync,
            HttpRequest request,
            CancellationToken cancellationToken)
            where T : HttpResponse
        {
            // Wall-clock time is kept only for the event's start time, while the stopwatch
            // supplies the latency.
            var startTime = DateTime.UtcNow;

            var timer = Stopwatch.StartNew();

            T response;
            try
            {
                response = await sendAsync(request, cancellationToken).ConfigureAwaitSafe();
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new HttpCallFailed(request.Url, startTime, timer.ElapsedMilliseconds, ex));
                // A bare throw keeps the original stack trace, so the failure is published once
                // and the caller still sees the same exception.
                throw;
            }

            MetronomeManager.Publish(
                new HttpCall(request.Url, startTime, timer.ElapsedMilliseconds, response.StatusCode));

            return response;
        }

        /// <summary>
        /// Disposal passes straight through to the wrapped service.
        /// </summary>
        public void Dispose() => _service?.Dispose();
    }
}
