/*
 * Sends an HttpRequest through one shared HttpClient. The request is turned into an
 * HttpRequestMessage and sent with a token that also fires on the request's Timeout. A failed
 * connection or a timeout becomes NoResponseException, and response and content headers are merged
 * into one dictionary. GetStringResponseAsync builds on SendRequestAsync: it reads the body as a
 * string and disposes the content response before returning a plain result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Psf.Threading.Tasks;

namespace Telrania.Http
{
    /// <summary>
    /// Sends requests through HttpClient. A call that gets no response, the request's own Timeout
    /// included, throws NoResponseException; the caller's cancellation stays a cancellation.
    /// </summary>
    public class MessageHandlerHttpService : IHttpService
    {
        private readonly HttpClient _client = new HttpClient();

        public async Task<HttpResponseWithStringContent> GetStringResponseAsync(
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            using (var response = await SendRequestAsync(request, cancellationToken).ConfigureAwaitSafe())
            {
                var content = await response.ReadContentAsStringAsync().ConfigureAwaitSafe();

                return new HttpResponseWithStringContent(response.StatusCode, request, response.Headers, content);
            }
        }

        public async Task<HttpContentResponse> SendRequestAsync(
            HttpRequest request,
            CancellationToken cancellationToken)
        {
            using (var message = CreateMessage(request))
            using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                // A zero or negative Timeout sets no limit of its own; the caller's token still
                // applies.
                if (request.Timeout > TimeSpan.Zero)
                {
                    timeout.CancelAfter(request.Timeout);
                }

                HttpResponseMessage response;
                try
                {
                    response = await _client.SendAsync(message, timeout.Token).ConfigureAwaitSafe();
                }
                catch (HttpRequestException exception)
                {
                    throw new NoResponseException($"No response from {request.Url}.", exception);
                }
                catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested)
                {
                    // The filter above keeps a caller's cancellation as
                    // OperationCanceledException. Only a cancellation from the Timeout becomes
                    // NoResponseException, e.g. 200 ms against a server that answers after 1000
                    // ms.
                    throw new NoResponseException($"No response from {request.Url} in time.", exception);
                }

                // Content-Type and the other content headers live on response.Content, so both
                // sets are merged here; values are copied into lists.
                var headers = response.Headers.Concat(response.Content.Headers)
                    .ToDictionary(header => header.Key, header => (ICollection<string>)header.Value.ToList());

                // The HttpResponseMessage is not disposed here; it goes to the returned response,
                // and disposing that response makes later reads throw.
                return new MessageHandlerContentResponse(response, request, headers);
            }
        }

        private static HttpRequestMessage CreateMessage(HttpRequest request)
        {
            var message = new HttpRequestMessage(request.HttpMethod, request.Url);

            if (request.Content != null)
            {
                message.Content = new ByteArrayContent(request.Content.Content);
                message.Content.Headers.ContentType =
                    new MediaTypeHeaderValue(request.Content.MediaType) {CharSet = request.Content.Charset};
            }

            foreach (var header in request.Headers)
            {
                // Names that belong to content headers, such as Content-Type, are refused here and
                // go on the content instead; without content they are dropped.
                if (!message.Headers.TryAddWithoutValidation(header.Key, header.Value))
                {
                    message.Content?.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }
            }

            return message;
        }

        public void Dispose() => _client.Dispose();
    }
}
