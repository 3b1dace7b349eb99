/*
 * Exercises the decorators end to end against LoopbackServer. It covers retries of network and
 * server errors, the doubling retry delay and its cancellation, and a throttle limit of one call
 * at a time. It also covers per-call time logging and the monitoring events each built service
 * writes to standard output. Server handlers count calls with Interlocked or a lock because the
 * server runs each request on its own task.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Decorators;
using Telrania.Http.Exceptions;
using Telrania.Http.Extensions;
using Telrania.Http.Request;
using Xunit;

namespace Telrania.Http.Tests
{
    public class DecoratorTests
    {
        /// <summary>
        /// A port taken from FreePort and left unbound, so every request to it fails to connect.
        /// </summary>
        private static readonly string ClosedUrl = $"http://127.0.0.1:{LoopbackServer.FreePort()}/";

        [Fact]
        public async Task NetworkErrorsAreRetriedThreeTimes()
        {
            var logger = new RecordingLogger();
            using (var service = new HttpServiceBuilder()
                .RetryOnNetworkErrors(new NoResponseRetryPolicy(3, 1))
                .TrackRequestsTime(logger)
                .Build())
            {
                await Assert.ThrowsAsync<NoResponseException>(() => service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, ClosedUrl),
                    CancellationToken.None));

                // One logged call per attempt: the first try plus the three retries that
                // NoResponseRetryPolicy(3, 1) allows.
                Assert.Equal(4, logger.Calls.Count);
            }
        }

        [Fact]
        public async Task ServerErrorsAreRetriedUpToTheLimit()
        {
            // Call numbers start at 1, so calls 1 and 2 get 500 and call 3 gets 200, giving (200,
            // 3).
            Assert.Equal((200, 3), await CallWithRetryOn500(call => call < 3 ? 500 : 200));
            // A 503 on every call stops after three retries, and the last response is returned
            // rather than thrown: four calls.
            Assert.Equal((503, 4), await CallWithRetryOn500(call => 503));
            // 404 is not a server error, so there is no retry.
            Assert.Equal((404, 1), await CallWithRetryOn500(call => 404));
        }

        [Fact]
        public async Task RetryDelayDoublesAndCancellingTheWaitEndsRetries()
        {
            var calls = 0;
            using (var server = new LoopbackServer(context =>
            {
                Interlocked.Increment(ref calls);
                return LoopbackServer.Reply(context, 500, "");
            }))
            using (var service = new HttpServiceBuilder().RetryOn500(new ServerErrorsRetryPolicy(3, 60000)).Build())
            using (var cancellation = new CancellationTokenSource(300))
            {
                // The first 500 starts a 60000 ms wait; the 300 ms token cancels that wait, so the
                // call throws instead of retrying.
                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, server.Url),
                    cancellation.Token));

                Assert.Equal(1, calls);
            }

            // The delay doubles from the base for each attempt index: 100, 200 and 400 ms.
            Assert.Equal(
                new[] {100, 200, 400},
                new[] {0, 1, 2}.Select(new NoResponseRetryPolicy(3, 100).GetNextRetryDelayMs));
        }

        [Fact]
        public async Task ThrottledCallsNeverOverlap()
        {
            var gate = new object();
            var running = 0;
            var most = 0;
            using (var server = new LoopbackServer(async context =>
            {
                lock (gate)
                {
                    // most keeps the highest number of handlers seen running at the same time.
                    most = Math.Max(most, ++running);
                }

                await Task.Delay(100);
                lock (gate)
                {
                    running--;
                }

                await LoopbackServer.Reply(context, 200, "");
            }))
            using (var service = new HttpServiceBuilder().ThrottleRequests(1).Build())
            {
                var calls = Enumerable.Range(0, 4).Select(_ => service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, server.Url),
                    CancellationToken.None)).ToList();
                // This fifth call's token fires after 50 ms while the single slot is still busy,
                // so its wait for a slot is cancelled.
                var waiting = service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, server.Url),
                    new CancellationTokenSource(50).Token);

                await Assert.ThrowsAnyAsync<OperationCanceledException>(() => waiting);
                await Task.WhenAll(calls);
                // With a limit of one, the server never sees two requests at once.
                Assert.Equal(1, most);
            }
        }

        [Fact]
        public async Task TimeTrackingLogsEachCall()
        {
            var logger = new RecordingLogger();
            using (var server = new LoopbackServer(async context =>
            {
                await Task.Delay(100);
                await LoopbackServer.Reply(context, 200, "");
            }))
            using (var service = new HttpServiceBuilder().TrackRequestsTime(logger).Build())
            {
                var request = new HttpRequest(HttpMethod.Get, server.Url);
                await service.GetStringResponseAsync(request, CancellationToken.None);

                var call = Assert.Single(logger.Calls);
                Assert.Same(request, call.Request);
                // The range starts at 90, just under the server's 100 ms delay.
                Assert.InRange(call.ElapsedMs, 90, 10000);
            }
        }

        [Fact]
        public async Task CallsArePublishedToMonitoring()
        {
            var output = new StringWriter();
            var original = Console.Out;
            using (var server = new LoopbackServer(context => LoopbackServer.Reply(context, 202, "")))
            using (var service = new HttpServiceBuilder().Build())
            {
                // Console output is swapped only around the two calls and restored in finally, so
                // later output is not captured.
                Console.SetOut(output);
                try
                {
                    await service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url), CancellationToken.None);
                    await Assert.ThrowsAsync<NoResponseException>(() => service.GetStringResponseAsync(
                        new HttpRequest(HttpMethod.Get, ClosedUrl),
                        CancellationToken.None));
                }
                finally
                {
                    Console.SetOut(original);
                }

                var lines = output.ToString().Split(Environment.NewLine);
                // The space after the URL makes the match end exactly at the URL, since published
                // properties are separated by spaces.
                Assert.Contains(lines, line => line.StartsWith("HttpCall ") &&
                    line.Contains("StatusCode=202") && line.Contains($"Url={server.Url} "));
                // A failed call is published as HttpCallFailed, with the exception shown by its
                // type name.
                Assert.Contains(lines, line => line.StartsWith("HttpCallFailed ") &&
                    line.Contains("Exception=NoResponseException") && line.Contains($"Url={ClosedUrl} "));
            }
        }

        private static async Task<(int StatusCode, int Calls)> CallWithRetryOn500(Func<int, int> statusForCall)
        {
            var calls = 0;
            // statusForCall receives the 1-based call number that Interlocked.Increment returns.
            using (var server = new LoopbackServer(context =>
                LoopbackServer.Reply(context, statusForCall(Interlocked.Increment(ref calls)), "")))
            using (var service = new HttpServiceBuilder().RetryOn500(new ServerErrorsRetryPolicy(3, 1)).Build())
            {
                var response = await service.GetStringResponseAsync(
                    new HttpRequest(HttpMethod.Get, server.Url),
                    CancellationToken.None);

                return (response.StatusCode, calls);
            }
        }

        private class RecordingLogger : ITimeTrackingLogger
        {
            /// <summary>
            /// A concurrent queue, since LogRequestTime can be called from other threads.
            /// </summary>
            public ConcurrentQueue<(HttpRequest Request, long ElapsedMs)> Calls { get; } =
                new ConcurrentQueue<(HttpRequest Request, long ElapsedMs)>();

            public void LogRequestTime(HttpRequest request, long elapsedMs) => Calls.Enqueue((request, elapsedMs));
        }
    }
}
