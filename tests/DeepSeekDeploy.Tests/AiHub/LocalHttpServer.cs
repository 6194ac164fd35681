using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace DeepSeekDeploy.Tests.AiHub
{
    /// <summary>
    /// An HTTP server on a free loopback port that answers every request with the given handler.
    /// </summary>
    internal sealed class LocalHttpServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string BaseUrl { get; }

        public LocalHttpServer(Func<HttpListenerContext, Task> handle)
        {
            // FreePort chooses the port, and the listener binds only this loopback prefix.
            BaseUrl = "http://127.0.0.1:" + OllamaStandIn.FreePort() + "/";
            _listener.Prefixes.Add(BaseUrl);
            _listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    // Stopping the listener makes GetContextAsync throw, which ends this loop.
                    try { ctx = await _listener.GetContextAsync(); } catch { return; }
                    // Each request gets its own task, so a slow handler does not hold back the
                    // next request.
                    _ = Task.Run(async () =>
                    {
                        // Handler errors are swallowed, and the response is always closed so the
                        // client sees the reply end.
                        try { await handle(ctx); } catch { }
                        finally { try { ctx.Response.Close(); } catch { } }
                    });
                }
            });
        }

        public static async Task WriteAsync(HttpListenerContext ctx, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            await ctx.Response.OutputStream.WriteAsync(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch { }
        }
    }
}
