/*
 * Contract for the core service and each decorator: one call returns the status, headers and body
 * already read as a string, the other returns a response whose content the caller reads and
 * disposes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Request;
using Telrania.Http.Response;

namespace Telrania.Http
{
    public interface IHttpService : IDisposable
    {
        Task<HttpResponseWithStringContent> GetStringResponseAsync(
            HttpRequest request,
            CancellationToken cancellationToken);

        Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken);
    }
}
