/*
 * Test HTTP server on 127.0.0.1. The constructor reserves a free port, starts an HttpListener and
 * accepts requests in a background loop. Each handler runs on its own task, and the response is
 * closed when the handler finishes. Reply writes a status and a text body, with the charset named
 * in Content-Type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Telrania.Http.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 and a free port that answers each request with the handler.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public LoopbackServer(Func<HttpListenerContext, Task> handle)
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var context = await _listener.GetContextAsync();
                    // Running each request on its own task means a slow handler does not hold up
                    // accepting the next request.
                    _ = Task.Run(async () =>
                    {
                        await handle(context);
                        context.Response.Close();
                    });
                }
            });
        }

        public string Url { get; }

        /// <summary>
        /// A port that nothing listens on once this returns.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the system choose an unused port, which is read back and then released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static async Task Reply(HttpListenerContext context, int statusCode, string body, Encoding encoding = null)
        {
            encoding = encoding ?? Encoding.UTF8;
            var bytes = encoding.GetBytes(body);
            context.Response.StatusCode = statusCode;
            // WebName gives utf-8 for the default, which the tests expect as text/plain;
            // charset=utf-8.
            context.Response.ContentType = "text/plain; charset=" + encoding.WebName;
            await context.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public void Dispose() => _listener.Close();
    }
}
