using System.Threading.Tasks;
using Torlavex.AIHelper;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    [Collection(nameof(AIHelperServers))]
    public class YiyanChatClientTests(AIHelperServers servers)
    {
        [Fact]
        public async Task YiyanClientTakesATokenAndStreamsRepliesWithTheHistory()
        {
            var client = AIHelperFactory.Instance.CreateYiyanChatClient(servers.YiyanConfig("api-key"));

            var first = await client.GetReplyAsync("hello there");
            Assert.True(first.Success, first.ErrorMessage);
            Assert.Equal("You said: hello there", first.Message.Content);
            Assert.True(first.UsageTokens > 0);

            // The stand-in refuses a message list that is not user/assistant pairs ending with the user.
            var second = await client.GetReplyAsync("and again");
            Assert.Equal("You said: and again", second.Message.Content);
            Assert.Equal(4, client.HistoryMessageContext.Count);
        }
    }
}
