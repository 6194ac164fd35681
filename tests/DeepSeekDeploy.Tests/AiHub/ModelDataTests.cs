using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AiHub;
using AiHub.Helpers;
using DeepSeekDeploy.Config;
using Newtonsoft.Json;
using Xunit;

namespace DeepSeekDeploy.Tests.AiHub
{
    public class ModelDataTests
    {
        [Fact]
        public async Task CatalogueIsFetchedThroughItsDownloadUrlWithRetries()
        {
            int infoCalls = 0;
            string baseUrl = null;
            using (var server = new LocalHttpServer(async ctx =>
            {
                switch (ctx.Request.Url.AbsolutePath)
                {
                    case "/info":
                        // The first answer fails, so the catalogue comes on the second attempt.
                        if (Interlocked.Increment(ref infoCalls) == 1) { ctx.Response.StatusCode = 500; return; }
                        // baseUrl is set after the server starts and before any request arrives.
                        await LocalHttpServer.WriteAsync(ctx, "{\"data\":{\"url\":\"" + baseUrl + "models.json\"}}");
                        break;
                    case "/models.json":
                        // Size is above Int32.MaxValue, so the read fails unless Size is a 64-bit
                        // field.
                        await LocalHttpServer.WriteAsync(ctx, "{\"DefaultDownloadSourceType\":\"Default\",\"Models\":[{\"Name\":\"DS-R1:7b\",\"Size\":4683073952}]}");
                        break;
                    default:
                        ctx.Response.StatusCode = 404;
                        break;
                }
            }))
            {
                baseUrl = server.BaseUrl;
                // The text after the space names the path in the first answer that holds the
                // catalogue address. Two attempts cover the first 500.
                var data = await ConfigDownloadHelper.DownloadAsync<ModelsData>(server.BaseUrl + "info --DownloadUrl=data.url", 2);
                Assert.Equal(2, infoCalls);
                Assert.Equal("Default", data.DefaultDownloadSourceType);
                Assert.Equal("DS-R1:7b", data.Models.Single().Name);

                // A 404 on every attempt ends in a plain Exception with this message.
                var ex = await Assert.ThrowsAsync<Exception>(() => ConfigDownloadHelper.DownloadAsync<ModelsData>(server.BaseUrl + "missing.json", 2));
                Assert.Equal("Configuration file download failed", ex.Message);
            }
        }

        [Fact]
        public void CommonSourceGivesTheFirstItemOfEachName()
        {
            var source = JsonConvert.DeserializeObject<DownloadSourceInfo>(@"{""Name"":""DS-R1:7b"",""Items"":[
                {""Name"":""model"",""Url"":""http://127.0.0.1/a.gguf"",""Sha256"":""abc"",""UrlType"":""Common""},
                {""Name"":""model"",""Url"":""http://127.0.0.1/b.gguf""},
                {""Name"":""modelfile"",""Url"":""http://127.0.0.1/a.json""}]}");
            // The first "model" item wins, even though a second one follows it.
            Assert.Equal("http://127.0.0.1/a.gguf", source.GetModelUrl());
            Assert.Equal("abc", source.GetModelSha256());
            Assert.Equal("http://127.0.0.1/a.json", source.GetModelfileUrl());
            // No item is named for Ollama, so the result is null.
            Assert.Null(source.GetOllamaUrl());
        }

        [Fact]
        public void TencentOssSourceAsksTheDownloadsServerOnceWithin30Seconds()
        {
            int infoCalls = 0;
            string query = null;
            using (var server = new LocalHttpServer(async ctx =>
            {
                Interlocked.Increment(ref infoCalls);
                query = ctx.Request.Url.Query;
                await LocalHttpServer.WriteAsync(ctx, "{\"data\":{\"url\":\"http://127.0.0.1/signed/" + ctx.Request.QueryString["filePath"] + "\"}}");
            }))
            {
                // The server address is read from this variable. The finally clears it so other
                // tests see none.
                Environment.SetEnvironmentVariable("DEEPSEEKDEPLOY_DOWNLOADS_URL", server.BaseUrl + "pull/record/getTencentDownloadInfo?bucketName=models");
                try
                {
                    var source = JsonConvert.DeserializeObject<DownloadSourceInfo>(@"{""Name"":""small"",""Items"":[
                        {""Name"":""model"",""Url"":""small.gguf"",""UrlType"":""TencentOss""}]}");
                    // Url is only a file path here. The returned address is the server's data.url.
                    Assert.Equal("http://127.0.0.1/signed/small.gguf", source.GetModelUrl());
                    // filePath and packageName are appended after the query already in the
                    // variable.
                    Assert.Equal("?bucketName=models&filePath=small.gguf&packageName=" + AppStore.PackageName, query);
                    // The repeat call reuses the first answer, so the server is asked only once.
                    Assert.Equal("http://127.0.0.1/signed/small.gguf", source.GetModelUrl());
                    Assert.Equal(1, infoCalls);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DEEPSEEKDEPLOY_DOWNLOADS_URL", null);
                }
            }
        }

        [Fact]
        public void ProgressAddsUpWeightedSteps()
        {
            var progress = new ProgressCallback();
            progress.SetStep("model", 1);
            progress.SetStep("ollama_d", 0.5);
            progress.SetStep("ollama_e", 0.5);
            progress.AddCurrentValue("ollama_d", 100);
            // The weights sum to 2, so ollama_d at 100 gives 0.5 × 100 / 2 = 25.
            Assert.Equal(25, progress.ProgressValue, 6);
            // An unknown step name is ignored.
            progress.AddCurrentValue("unknown", 100);
            progress.AddCurrentValue("model", 50);
            // model at 50 adds 1 × 50 / 2 = 25, giving 50.
            Assert.Equal(50, progress.ProgressValue, 6);
            progress.AddCurrentValue("model", 50);
            progress.AddCurrentValue("ollama_e", 100);
            // (1 × 100 + 0.5 × 100 + 0.5 × 100) / 2 = 100.
            Assert.Equal(100, progress.ProgressValue, 6);
            progress.AddCurrentValue("model", 100);
            // A step does not count past 100, so the total stays at 100.
            Assert.Equal(100, progress.ProgressValue, 6);

            progress.SetState(ProgressState.Completed);
            // After Reset only the new step counts: 40 at weight 1 out of a total weight of 1
            // gives 40.
            progress.Reset();
            Assert.Equal(ProgressState.None, progress.State);
            progress.SetStep("model", 1);
            progress.AddCurrentValue("model", 40);
            Assert.Equal(40, progress.ProgressValue, 6);
        }
    }
}
