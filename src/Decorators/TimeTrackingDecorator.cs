/*
 * Times each call through the wrapped service and reports the elapsed whole milliseconds to the
 * logger. The stopwatch starts just before the inner call, and the report sits in a finally block,
 * so exceptions and cancellations are timed too and still propagate. Both send methods share one
 * generic helper.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Psf.Threading.Tasks;

namespace Telrania.Http.Decorators
{
    /// <summary>
    /// Hands the time of every call, failed calls included, to the logger.
    /// </summary>
    public class TimeTrackingDecorator : IHttpService
    {
        private readonly IHttpService _service;
        private readonly ITimeTrackingLogger _logger;

        public TimeTrackingDecorator(IHttpService service, ITimeTrackingLogger logger)
        {
            _service = service;
            _logger = logger;
        }

        public Task<HttpResponseWithStringContent> GetStringResponseAsync(
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            return Track(_service.GetStringResponseAsync, request, cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return Track(_service.SendRequestAsync, request, cancellationToken);
        }

        private async Task<T> Track<T>(
            Func<HttpRequest, CancellationToken, Task<T>> sendAsync,
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            var timer = Stopwatch.StartNew();
            try
            {
                return await sendAsync(request, cancellationToken).ConfigureAwaitSafe();
            }
            finally
            {
                // The timing ends when the inner task completes, so any later reading of a
                // SendRequestAsync response's content is not counted. The logger gets the very
                // request object passed in, which the tests check by reference.
                _logger.LogRequestTime(request, timer.ElapsedMilliseconds);
            }
        }

        public void Dispose() => _service.Dispose();
    }
}
