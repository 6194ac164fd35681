using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            service.StartConfig.OLLAMA_HOST = "127.0.0.1:" + OllamaStandIn.FreePort();
            try
            {
                Assert.Equal("0.5.7", service.GetOllamaVersion());
                service.StartService();
                Assert.True(service.IsRuning);
                Assert.Empty(await service.GetTagsAsync());

                Directory.CreateDirectory(Path.Combine(service.ModelsDir, "blobs"));
                // A GGUF header: magic, version 3, no tensors, one key: general.architecture = "bert".
                var gguf = new MemoryStream();
                using (var w = new BinaryWriter(gguf))
                {
                    w.Write(0x46554747u); w.Write(3u); w.Write(0ul); w.Write(1ul);
                    w.Write(20ul); w.Write(System.Text.Encoding.ASCII.GetBytes("general.architecture")); w.Write(8u);
                    w.Write(4ul); w.Write(System.Text.Encoding.ASCII.GetBytes("bert"));
                }
                File.WriteAllBytes(Path.Combine(service.ModelsDir, "blobs", "sha256-abc"), gguf.ToArray());
                var results = service.Create(new OllamaCreateParams { Model = "m1", Files = new Dictionary<string, string> { ["gguf"] = "sha256:abc" } }).ToList();
                Assert.Equal("success", results.Last().Status);
                var tag = Assert.Single(await service.GetTagsAsync());
                Assert.Equal("m1", tag.GetModelName());
                Assert.Equal(gguf.ToArray().Length, tag.Size);

                var missing = service.Create(new OllamaCreateParams { Model = "m2", Files = new Dictionary<string, string> { ["gguf"] = "sha256:none" } }).ToList();
                Assert.NotNull(Assert.Single(missing).Error);

                service.StopService();
                Assert.False(service.IsRuning);
            }
            finally
            {
                service.StopService();
                try { Directory.Delete(service.OllamaDir, true); } catch { }
                try { Directory.Delete(service.ModelsDir, true); } catch { }
            }
        }

        [Fact]
        public void WithoutOllamaExeThereIsNoVersionAndStartThrows()
        {
            var service = new OllamaService { OllamaDir = Path.Combine(Path.GetTempPath(), "aihub-none-" + Guid.NewGuid().ToString("N")) };
            Assert.Equal(string.Empty, service.GetOllamaVersion());
            Assert.Throws<FileNotFoundException>(() => service.StartService());
            Assert.False(service.IsRuning);
        }
    }
}
