using System;
using System.Threading.Tasks;
using Torlavex.AIHelper;
using Torlavex.AIHelper.Impls.Yiyan;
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

        [Fact]
        public async Task AFailedTurnLeavesTheEarlierTurnsInLaterRequests()
        {
            var client = AIHelperFactory.Instance.CreateYiyanChatClient(servers.YiyanConfig("api-key"));
            var config = (YiyanChatClientConfig)client.Config;
            Assert.True((await client.GetReplyAsync("hello there")).Success);

            // The stand-in refuses the key, so the second turn fails before any reply text.
            config.ApiKey = "wrong-key";
            await Assert.ThrowsAnyAsync<Exception>(() => client.GetReplyAsync("lost turn"));

            // The stand-in counts the characters of every message sent as prompt tokens: u1, a1 and
            // u3, plus the three reply pieces.
            config.ApiKey = "api-key";
            var third = await client.GetReplyAsync("third");
            Assert.Equal("You said: third", third.Message.Content);
            Assert.Equal("hello there".Length + "You said: hello there".Length + "third".Length + 3, third.UsageTokens);
        }
    }
}
