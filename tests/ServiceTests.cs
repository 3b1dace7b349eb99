/*
 * Runs the core service against LoopbackServer. The cases are a POST whose headers and JSON body
 * the server records into one string, Latin-1 decoding driven by the server's charset, and the
 * split between no response and caller cancellation. No response throws NoResponseException, while
 * a caller's cancellation stays OperationCanceledException.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Exceptions;
using Telrania.Http.Extensions;
using Telrania.Http.Request;
using Xunit;

namespace Telrania.Http.Tests
{
    public class ServiceTests
    {
        [Fact]
        public async Task SendsRequestAndReadsResponseOnce()
        {
            string seen = null;
            using (var server = new LoopbackServer(async context =>
            {
                var request = context.Request;
                var body = await new StreamReader(request.InputStream).ReadToEndAsync();
                seen = $"{request.HttpMethod} {request.Url.PathAndQuery} {request.Headers["X-Test"]}|" +
                    $"{request.Headers["X-Set"]}|{request.Headers["Cache-Control"]}|{request.UserAgent}|" +
                    $"{request.ContentType}|{body}";
                context.Response.AddHeader("X-Reply", "yes");
                await LoopbackServer.Reply(context, 201, "created");
            }))
            using (var service = new HttpServiceBuilder().Build())
            {
                // AddHeader twice sends both values, which the server reads joined as "a, b";
                // SetHeader twice keeps only the last value.
                var request = new HttpRequest(HttpMethod.Post, server.Url + "items?id=1")
                    .AddHeader("X-Test", "a")
                    .AddHeader("X-Test", "b")
                    .SetHeader("X-Set", "old")
                    .SetHeader("X-Set", "new")
                    .WithNoCache()
                    .WithUserAgent("tester")
                    .WithJsonContent("{\"é\":1}");

                using (var response = await service.SendRequestAsync(request, CancellationToken.None))
                {
                    Assert.Equal(201, response.StatusCode);
                    Assert.Same(request, response.Request);
                    Assert.Equal(new[] {"yes"}, response.Headers["X-Reply"]);
                    // Content-Type comes from the content headers, merged into the same dictionary
                    // as X-Reply.
                    Assert.Equal(new[] {"text/plain; charset=utf-8"}, response.Headers["Content-Type"]);
                    Assert.Equal("created", await response.ReadContentAsStringAsync());
                    // Content can be read once; a second read throws InvalidOperationException.
                    await Assert.ThrowsAsync<InvalidOperationException>(() => response.ReadContentAsBytesAsync());
                }

                // é is sent as UTF-8 bytes and read back intact by the server's StreamReader,
                // which decodes UTF-8 by default.
                Assert.Equal(
                    "POST /items?id=1 a, b|new|no-cache|tester|application/json; charset=utf-8|{\"é\":1}",
                    seen);

                // The same request object is sent again; disposing the response before reading
                // makes the read throw ObjectDisposedException.
                var disposed = await service.SendRequestAsync(request, CancellationToken.None);
                disposed.Dispose();
                await Assert.ThrowsAsync<ObjectDisposedException>(() => disposed.ReadContentAsStringAsync());
            }
        }

        [Fact]
        public async Task StringResponseUsesTheServersCharset()
        {
            using (var server = new LoopbackServer(context => LoopbackServer.Reply(
                context,
                200,
                context.Request.Url.AbsolutePath == "/empty" ? "" : "café",
                Encoding.Latin1)))
            using (var service = new HttpServiceBuilder().Build())
            {
                var response = await service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, server.Url),
                    CancellationToken.None);
                var empty = await service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, server.Url + "empty"),
                    CancellationToken.None);

                // Latin-1 encodes é as a single byte that is not valid UTF-8, so getting café back
                // shows the response's charset was used.
                Assert.Equal("café", response.Content);
                // An empty body gives an empty string.
                Assert.Equal("", empty.Content);
            }
        }

        [Fact]
        public async Task NoResponseThrowsNoResponseExceptionButCancellationStays()
        {
            using (var server = new LoopbackServer(async context =>
            {
                await Task.Delay(1000);
                await LoopbackServer.Reply(context, 200, "late");
            }))
            using (var service = new HttpServiceBuilder().Build())
            using (var cancellation = new CancellationTokenSource(200))
            {
                var closed = new HttpRequest(HttpMethod.Get, $"http://127.0.0.1:{LoopbackServer.FreePort()}/");
                // A Timeout of 200 ms against a handler that answers after 1000 ms.
                var slow = new HttpRequest(HttpMethod.Get, server.Url) {Timeout = TimeSpan.FromMilliseconds(200)};

                // Nothing listens on the fresh port, so the connection fails and the error is
                // wrapped.
                await Assert.ThrowsAsync<NoResponseException>(() => service.SendRequestAsync(closed, CancellationToken.None));
                await Assert.ThrowsAsync<NoResponseException>(() => service.SendRequestAsync(slow, CancellationToken.None));
                // Here the caller's own token ends the call, so the cancellation is not wrapped.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.SendRequestAsync(
                    new HttpRequest(HttpMethod.Get, server.Url),
                    cancellation.Token));
            }
        }
    }
}
