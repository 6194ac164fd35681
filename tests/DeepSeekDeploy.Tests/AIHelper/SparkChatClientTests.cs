using System.Linq;
using Torlavex.AIHelper;
using Torlavex.AIHelper.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    [Collection(nameof(AIHelperServers))]
    public class SparkChatClientTests(AIHelperServers servers)
    {
        [Fact]
        public void SparkClientSignsTheHandshakeAndStreamsALongReply()
        {
            var client = AIHelperFactory.Instance.CreateSparkChatClient(servers.SparkConfig());

            // Chinese text has no spaces, so the stand-in echoes it in one frame well over 1 KB.
            var question = string.Concat(Enumerable.Repeat("讯飞星火的回答往往很长，", 60));
            // Split at spaces, the echo is "You", " said:" and the whole question, so exactly
            // three frames arrive.
            var parts = client.GetReplyUseStream(question).ToList();

            Assert.All(parts, p => Assert.True(p.Success, p.ErrorMessage));
            Assert.Equal(new[] { MessageState.FirstReply, MessageState.Replying, MessageState.Completed }, parts.Select(p => p.MessageState).ToArray());
            Assert.Equal("You said: " + question, string.Concat(parts.Select(p => p.Message.Content)));
            Assert.True(parts.Last().UsageTokens > 0);
        }
    }
}
