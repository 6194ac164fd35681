using System.Linq;
using System.Threading.Tasks;
using Torlavex.AIHelper;
using Torlavex.AIHelper.Impls.ChatGpt;
using Torlavex.AIHelper.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    public class ChatGptChatClientTests
    {
        [Fact]
        public async Task ChatGptClientStreamsTheReplyComputedFromTheQuestion()
        {
            using (var server = new OllamaStandIn())
            {
                var client = AIHelperFactory.Instance.CreateChatClient(new ChatGptChatClientConfig
                {
                    Url = server.BaseUrl + "/v1/chat/completions",
                    Model = "gpt-test",
                    ApiKey = "key",
                });

                var parts = client.GetReplyUseStream("how are you").ToList();
                Assert.All(parts, p => Assert.True(p.Success));
                Assert.Equal(MessageState.Completed, parts.Last().MessageState);
                Assert.Equal("You said: how are you", string.Concat(parts.Select(p => p.Message.Content)));

                // A second call on the same client checks the non-streaming path after a finished
                // stream.
                var reply = await client.GetReplyAsync("second question");
                Assert.True(reply.Success);
                Assert.Equal("You said: second question", reply.Message.Content);
            }
        }
    }
}
