using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using AiHub;
using Xunit;

namespace DeepSeekDeploy.Tests.AiHub
{
    public class OllamaServiceTests
    {
        /// <summary>
        /// StopService kills every "ollama" process run from OllamaDir, so the service gets its own
        /// copy of the stand-in rather than the folder other tests' stand-ins run from.
        /// </summary>
        private static string CopyStandIn()
        {
            var dir = Path.Combine(Path.GetTempPath(), "aihub-ollama-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            foreach (var file in Directory.GetFiles(OllamaStandIn.Dir))
            {
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            }
            return dir;
        }

        [Fact]
        public async Task ServiceStartsRegistersAModelFromItsBlobAndStops()
        {
            var service = new OllamaService { OllamaDir = CopyStandIn(), ModelsDir = Path.Combine(Path.GetTempPath(), "aihub-models-" + Guid.NewGuid().ToString("N")) };
            // A free port per test keeps this server from colliding with others.
            service.StartConfig.OLLAMA_HOST = "127.0.0.1:" + OllamaStandIn.FreePort();
            try
            {
                Assert.Equal("0.5.7", service.GetOllamaVersion());
                service.StartService();
                Assert.True(service.IsRunning);
                // A new, empty ModelsDir lists no tags.
                Assert.Empty(await service.GetTagsAsync());

                // The digest "sha256:abc" is looked up as the file blobs/sha256-abc under
                // ModelsDir.
                Directory.CreateDirectory(Path.Combine(service.ModelsDir, "blobs"));
                // A GGUF header: magic, version 3, no tensors, one key: general.architecture = "bert".
                var gguf = new MemoryStream();
                using (var w = new BinaryWriter(gguf))
                {
                    // Each string is written as its 64-bit length and then its ASCII bytes; 20 and
                    // 4 are the lengths of the two texts.
                    w.Write(0x46554747u); w.Write(3u); w.Write(0ul); w.Write(1ul);
                    w.Write(20ul); w.Write(System.Text.Encoding.ASCII.GetBytes("general.architecture")); w.Write(8u);
                    w.Write(4ul); w.Write(System.Text.Encoding.ASCII.GetBytes("bert"));
                }
                File.WriteAllBytes(Path.Combine(service.ModelsDir, "blobs", "sha256-abc"), gguf.ToArray());
                // ToList drains every status line, and the last one must be success.
                var results = service.Create(new OllamaCreateParams { Model = "m1", Files = new Dictionary<string, string> { ["gguf"] = "sha256:abc" } }).ToList();
                Assert.Equal("success", results.Last().Status);
                var tag = Assert.Single(await service.GetTagsAsync());
                Assert.Equal("m1", tag.GetModelName());
                // The tag's size equals the blob's byte count.
                Assert.Equal(gguf.ToArray().Length, tag.Size);

                var missing = service.Create(new OllamaCreateParams { Model = "m2", Files = new Dictionary<string, string> { ["gguf"] = "sha256:none" } }).ToList();
                // A missing blob gives one result carrying an error, not an exception.
                Assert.NotNull(Assert.Single(missing).Error);

                service.StopService();
                Assert.False(service.IsRunning);
            }
            finally
            {
                // This runs again after the stop above, so StopService must do nothing when the
                // server is already down.
                service.StopService();
                try { Directory.Delete(service.OllamaDir, true); } catch { }
                try { Directory.Delete(service.ModelsDir, true); } catch { }
            }
        }

        [Fact]
        public void WithoutOllamaExeThereIsNoVersionAndStartThrows()
        {
            var service = new OllamaService { OllamaDir = Path.Combine(Path.GetTempPath(), "aihub-none-" + Guid.NewGuid().ToString("N")) };
            // Without the exe the version is empty rather than an exception.
            Assert.Equal(string.Empty, service.GetOllamaVersion());
            Assert.Throws<FileNotFoundException>(() => service.StartService());
            Assert.False(service.IsRunning);
        }

        [Fact]
        public void CreateYieldsEachStatusLineWhileTheServerIsStillWorking()
        {
            bool lastSent = false;
            var firstRead = new TaskCompletionSource<bool>();
            using (var server = new LocalHttpServer(async ctx =>
            {
                // Chunked sending lets the first line reach the client before the body is
                // complete.
                ctx.Response.SendChunked = true;
                var first = Encoding.UTF8.GetBytes("{\"status\":\"parsing GGUF\"}\n");
                await ctx.Response.OutputStream.WriteAsync(first, 0, first.Length);
                await ctx.Response.OutputStream.FlushAsync();
                // Waits until the caller has taken the first line. The 10 s cap keeps a stalled
                // caller from hanging the test.
                await Task.WhenAny(firstRead.Task, Task.Delay(10000));
                lastSent = true;
                var last = Encoding.UTF8.GetBytes("{\"status\":\"success\"}\n");
                await ctx.Response.OutputStream.WriteAsync(last, 0, last.Length);
            }))
            {
                var service = new OllamaService();
                service.StartConfig.OLLAMA_HOST = new Uri(server.BaseUrl).Authority;
                var seen = new List<string>();
                foreach (var result in service.Create(new OllamaCreateParams { Model = "m1" }))
                {
                    // The first result must be seen before the server sends the last line, which
                    // shows the lines are streamed.
                    seen.Add(result.Status + (lastSent ? " after the last line was sent" : ""));
                    firstRead.TrySetResult(true);
                }
                Assert.Equal(new[] { "parsing GGUF", "success after the last line was sent" }, seen);
            }
        }

        [Fact]
        public void IsRunningTurnsFalseOnceAFoundOrStartedServerExits()
        {
            var service = new OllamaService { OllamaDir = CopyStandIn(), ModelsDir = Path.Combine(Path.GetTempPath(), "aihub-models-" + Guid.NewGuid().ToString("N")) };
            try
            {
                // A server started elsewhere from OllamaDir is found by the process scan.
                var info = new ProcessStartInfo(Path.Combine(service.OllamaDir, "ollama.exe"), "serve") { UseShellExecute = false };
                info.EnvironmentVariables["OLLAMA_HOST"] = "127.0.0.1:" + OllamaStandIn.FreePort();
                info.EnvironmentVariables["OLLAMA_MODELS"] = service.ModelsDir;
                using (var found = Process.Start(info))
                {
                    // The process scan may take a moment to see the new server.
                    Assert.True(SpinWait.SpinUntil(() => service.IsRunning, 10000));
                    found.Kill();
                    found.WaitForExit();
                }
                // Once killed, the process no longer counts as running.
                Assert.False(service.IsRunning);

                // Another server holds the port, so the started one exits while the wait is answered.
                using (var other = new OllamaStandIn())
                {
                    // The started server shares the other's host, cannot bind, and exits.
                    service.StartConfig.OLLAMA_HOST = other.Host;
                    service.StartService();
                    Assert.True(SpinWait.SpinUntil(() => !service.IsRunning, 10000));
                }
            }
            finally
            {
                service.StopService();
                try { Directory.Delete(service.OllamaDir, true); } catch { }
                try { Directory.Delete(service.ModelsDir, true); } catch { }
            }
        }
    }
}
