using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AiHub;
using Xunit;

namespace DeepSeekDeploy.Tests.AiHub
{
    public class FileDownloaderTests
    {
        /// <summary>
        /// 4 MiB plus 123 bytes, so the last 16 KB chunk is short. Seed 7 gives the same bytes on
        /// every run.
        /// </summary>
        private static readonly byte[] Data = MakeData(4 * 1024 * 1024 + 123);

        private static byte[] MakeData(int length)
        {
            var data = new byte[length];
            new Random(7).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Serves Data in 16 KB chunks (counted before they are sent) with the given pause after
        /// each, honouring "Range: bytes=a-b" if asked.
        /// </summary>
        private static async Task ServeAsync(HttpListenerContext ctx, bool honourRange, int delayMs, Action<int> served)
        {
            // Without a usable Range header the whole body goes out with status 200.
            long from = 0, to = Data.Length - 1;
            var range = ctx.Request.Headers["Range"];
            if (honourRange && range != null && range.StartsWith("bytes="))
            {
                // "bytes=100-" splits into "100" and "", so the end stays at the last byte;
                // "bytes=0-0" serves one byte.
                var p = range.Substring(6).Split('-');
                from = long.Parse(p[0]);
                if (p[1].Length > 0) to = Math.Min(long.Parse(p[1]), to);
                ctx.Response.StatusCode = 206;
                ctx.Response.AddHeader("Content-Range", $"bytes {from}-{to}/{Data.Length}");
            }
            // The length counts both ends: 0-0 is 1 byte, 0-16383 is 16384.
            ctx.Response.ContentLength64 = to - from + 1;
            for (long pos = from; pos <= to; pos += 16 * 1024)
            {
                int n = (int)Math.Min(16 * 1024, to - pos + 1);
                // Bytes are counted before the write, so the count can run ahead of what the
                // client has read.
                served(n);
                await ctx.Response.OutputStream.WriteAsync(Data, (int)pos, n);
                if (delayMs > 0) await Task.Delay(delayMs);
            }
        }

        private static string NewDir() => Path.Combine(Path.GetTempPath(), "aihub-dl-" + Guid.NewGuid().ToString("N"));

        [Fact]
        public async Task DownloadsInPartsStopsOnCancelAllAndResumesWhereItStopped()
        {
            // Bytes served per run; the first run's answers may go on writing after the stop.
            var served = new long[2];
            int runIndex = 0;
            var aThirdServed = new TaskCompletionSource<bool>();
            using (var server = new LocalHttpServer(ctx =>
            {
                // The run index is read when the request arrives, so late answers to the first run
                // still add to served[0].
                int r = runIndex;
                return ServeAsync(ctx, true, 10, n =>
                {
                    // More than a third of the file has gone out, so the cancel lands partway
                    // through.
                    if (Interlocked.Add(ref served[r], n) > Data.Length / 3) aThirdServed.TrySetResult(true);
                });
            }))
            {
                var dir = NewDir();
                var path = Path.Combine(dir, "model.gguf");
                var downloader = AiHubFactory.DefaultFileDownloader;
                // The short interval lets the second run report at least one Downloading notice
                // with a speed.
                DownloadTask.NotifyInterval = 100;
                try
                {
                    using (var task = await downloader.CreateDownloadTaskAsync(new FileDownloadParams { DownloadUrl = server.BaseUrl + "model.gguf", Dir = dir, FileName = "model.gguf" }))
                    {
                        var run = task.StartAsync();
                        await aThirdServed.Task;
                        downloader.CancelAll();
                        await run;
                        Assert.Equal(DownloadTaskState.Stopped, task.State);
                    }
                    // A stopped download leaves nothing at the target path.
                    Assert.False(File.Exists(path));
                    var temp = await downloader.GetDownloadTempFileAsync(path);
                    // The downloader splits this file into four parts.
                    Assert.Equal(4, temp.PartialFileInfos.Count);
                    // Position - From is what each part already holds.
                    long done = temp.PartialFileInfos.Sum(p => p.Position - p.From);
                    // Some bytes arrived before the stop, but not all of them.
                    Assert.InRange(done, 1, Data.Length - 1);

                    // From here on, requests count in served[1].
                    runIndex = 1;
                    DownloadInfo progress = null, last = null;
                    // Created from the path alone, the task picks up its parts from the temp file.
                    using (var task = await downloader.CreateDownloadTaskAsync(path))
                    {
                        task.DownloadInfoNotify += (s, e) =>
                        {
                            if (e.DownloadInfo.State == DownloadTaskState.Downloading) progress = e.DownloadInfo;
                            last = e.DownloadInfo;
                        };
                        await task.StartAsync();
                        Assert.Equal(DownloadTaskState.Completed, task.State);
                    }
                    // Only the rest is fetched again.
                    Assert.Equal(Data.Length - done, Interlocked.Read(ref served[1]));
                    Assert.Equal(Data, File.ReadAllBytes(path));
                    // The temp file is removed once the download completes.
                    Assert.False(File.Exists(path + downloader.DownloadTempFileExt));
                    Assert.True(progress.DownloadSpeed > 0);
                    Assert.Equal(DownloadTaskState.Completed, last.State);
                    Assert.Equal(Data.Length, last.FileInfo.Length);
                }
                finally
                {
                    try { Directory.Delete(dir, true); } catch { }
                }
            }
        }

        [Fact]
        public async Task ServerWithoutRangesIsFetchedWholeInOnePiece()
        {
            using (var server = new LocalHttpServer(ctx => ServeAsync(ctx, false, 0, n => { })))
            {
                var dir = NewDir();
                var path = Path.Combine(dir, "ollama.zip");
                try
                {
                    var info = await AiHubFactory.DefaultFileDownloader.GetFileInfoAsync(server.BaseUrl + "ollama.zip");
                    // The server ignores Range, so the file is reported as not resumable.
                    Assert.False(info.IsResumable);
                    using (var task = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(new FileDownloadParams { DownloadUrl = server.BaseUrl + "ollama.zip", Dir = dir, FileName = "ollama.zip" }))
                    {
                        await task.StartAsync();
                        Assert.Equal(DownloadTaskState.Completed, task.State);
                    }
                    Assert.Equal(Data, File.ReadAllBytes(path));
                    // No temp-file record remains after the download completes.
                    Assert.Null(await AiHubFactory.DefaultFileDownloader.GetDownloadTempFileAsync(path));
                }
                finally
                {
                    try { Directory.Delete(dir, true); } catch { }
                }
            }
        }

        [Fact]
        public async Task APieceAnsweredWithAnErrorPageFailsWithoutWritingIt()
        {
            using (var server = new LocalHttpServer(async ctx =>
            {
                // Only the one-byte probe gets real data. Every piece request gets a 500 with a
                // JSON body.
                if (ctx.Request.Headers["Range"] == "bytes=0-0")
                {
                    await ServeAsync(ctx, true, 0, n => { });
                    return;
                }
                ctx.Response.StatusCode = 500;
                await LocalHttpServer.WriteAsync(ctx, "{\"error\":\"internal server error\"}");
            }))
            {
                var dir = NewDir();
                var path = Path.Combine(dir, "model.gguf");
                try
                {
                    using (var task = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(new FileDownloadParams { DownloadUrl = server.BaseUrl + "model.gguf", Dir = dir, FileName = "model.gguf" }))
                    {
                        await task.StartAsync();
                        Assert.Equal(DownloadTaskState.Error, task.State);
                    }
                    var temp = await AiHubFactory.DefaultFileDownloader.GetDownloadTempFileAsync(path);
                    // No part moved forward, so none of the error body was written as file data.
                    Assert.All(temp.PartialFileInfos, p => Assert.Equal(p.From, p.Position));
                }
                finally
                {
                    try { Directory.Delete(dir, true); } catch { }
                }
            }
        }
    }
}
