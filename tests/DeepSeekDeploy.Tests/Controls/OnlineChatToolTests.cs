using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Aliyun.OSS;
using DeepSeekDeploy.Controls;
using Xunit;

namespace DeepSeekDeploy.Tests.Controls
{
    public class OnlineChatToolTests
    {
        /// <summary>
        /// The "Auto" model's client comes from the config object that OssHelper reads; here the
        /// OSS stand-in's folder holds it and its Url is the local Ollama stand-in.
        /// </summary>
        [Fact]
        public async Task OnlineChatStreamsTheReplyFromTheConfiguredServer()
        {
            // A fresh folder per run, so no config left from another run is read.
            var ossDir = Path.Combine(Path.GetTempPath(), "oss-" + Guid.NewGuid().ToString("N"));
            using (var server = new OllamaStandIn())
            {
                var config = Path.Combine(ossDir, "app-config-bucket", "pc-config", "DeepSeekDeploy", "OnlineModelConfig.json");
                Directory.CreateDirectory(Path.GetDirectoryName(config));
                // Url holds the full chat-completions path, not just the server's base address.
                File.WriteAllText(config, "{\"Model\":\"auto-model\",\"ApiKey\":\"key\",\"Url\":\"" + server.BaseUrl + "/v1/chat/completions\"}");
                // The variable is process-wide. It is cleared in finally, before the folder is
                // deleted, so later code does not look for config in a removed folder.
                Environment.SetEnvironmentVariable(OssClient.LocalDirVariable, ossDir);
                try
                {
                    var chat = await OnlineChatTool.GetOnlineChat();

                    // ToList drains the whole stream before anything is asserted.
                    var parts = chat.GetReplyUseStream("what is a knowledge base").ToList();

                    Assert.All(parts, p => Assert.True(p.Success));
                    // The reply arrives in parts. Only their concatenation must equal the whole
                    // text.
                    Assert.Equal("You said: what is a knowledge base", string.Concat(parts.Select(p => p.Message.Content)));
                }
                finally
                {
                    Environment.SetEnvironmentVariable(OssClient.LocalDirVariable, null);
                    Directory.Delete(ossDir, true);
                }
            }
        }
    }
}
