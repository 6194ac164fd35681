using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Torlavex.AIHelper;
using Torlavex.AIHelper.Impls.Qwen;
using Torlavex.AIHelper.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    [Collection(nameof(AIHelperServers))]
    public class ErrorPathTests(AIHelperServers servers)
    {
        [Fact]
        public async Task ServerRefusalsBecomeErrorsNotHangs()
        {
            // A body that is not "data:" lines (a JSON error) becomes a ChatClientException holding it.
            var qwen = AIHelperFactory.Instance.CreateChatClient(new QwenChatClientConfig { Url = servers.Ollama.BaseUrl + "/v1/no-such-path", ApiKey = "key" });
            // ToList drains the stream inside the lambda, so the exception is raised there and not
            // later.
            Assert.Contains("not found", Assert.Throws<ChatClientException>(() => qwen.GetReplyUseStream("hi").ToList()).Message);

            var wrongPath = servers.YiyanConfig("api-key");
            wrongPath.Url = servers.Yiyan.BaseUrl + "/chat";
            var yiyan = AIHelperFactory.Instance.CreateYiyanChatClient(wrongPath);
            Assert.Contains("error_code", Assert.Throws<ChatClientException>(() => yiyan.GetReplyUseStream("hi").ToList()).Message);

            // A refused key ends the call with an error, not a wait.
            yiyan = AIHelperFactory.Instance.CreateYiyanChatClient(servers.YiyanConfig("wrong-key"));
            var reply = yiyan.GetReplyAsync("hi");
            // WhenAny returns the reply only if it ends within 30 seconds. Otherwise the delay
            // wins and Assert.Same fails.
            Assert.Same(reply, await Task.WhenAny(reply, Task.Delay(30000, TestContext.Current.CancellationToken)));
            Assert.True(reply.IsFaulted);
        }

        [Fact]
        public void CancelStopsAStreamingReply()
        {
            var clients = new[]
            {
                AIHelperFactory.Instance.CreateChatClient(new QwenChatClientConfig { Url = servers.OpenAiUrl, ApiKey = "key" }),
                AIHelperFactory.Instance.CreateSparkChatClient(servers.SparkConfig()),
            };
            foreach (var client in clients)
            {
                var parts = new List<ChatResponse>();
                foreach (var part in client.GetReplyUseStream("one two three four five six seven eight"))
                {
                    parts.Add(part);
                    client.Cancel();
                }
                Assert.Equal(new[] { MessageState.FirstReply, MessageState.Cancel }, parts.Select(p => p.MessageState).ToArray());
            }
        }
    }
}
