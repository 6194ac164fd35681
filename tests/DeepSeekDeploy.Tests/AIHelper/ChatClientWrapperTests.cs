using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torlavex.AIHelper;
using Torlavex.AIHelper.Impls;
using Torlavex.AIHelper.Impls.ChatGpt;
using Torlavex.AIHelper.Impls.Qwen;
using Torlavex.AIHelper.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.AIHelper
{
    [Collection(nameof(AIHelperServers))]
    public class ChatClientWrapperTests(AIHelperServers servers)
    {
        [Fact]
        public async Task WrapperSwitchesFromChatGptToQwenKeepingTheHistoryAndExportsIt()
        {
            var wrapper = AIHelperFactory.Instance.CreateChatClientWrapper(new ChatGptChatClientConfig { Url = servers.OpenAiUrl, Model = "gpt-test", ApiKey = "key" });
            Assert.True((await wrapper.GetReplyAsync("first question")).Success);

            // Qwen points at the same OpenAI-style endpoint, so the switch shows only through
            // Config and the kept history.
            wrapper.ChangeAI(new QwenChatClientConfig { Url = servers.OpenAiUrl, Model = "qwen-test", ApiKey = "key" });
            Assert.IsType<QwenChatClientConfig>(wrapper.Config);
            var parts = wrapper.GetReplyUseStream("second question").ToList();
            Assert.Equal(MessageState.Completed, parts.Last().MessageState);
            Assert.Equal("You said: second question", string.Concat(parts.Select(p => p.Message.Content)));

            var file = Path.GetTempFileName();
            try
            {
                wrapper.ExportMessagesToTxt(file);
                // Both turns appear in order, so the ChatGPT turn survived ChangeAI.
                Assert.Equal(new[]
                {
                    "[User] first question", "[Assistant] You said: first question",
                    "[User] second question", "[Assistant] You said: second question",
                }, File.ReadAllLines(file));
            }
            finally
            {
                File.Delete(file);
            }
        }

        /// <summary>A config type declared outside the library.</summary>
        public class LocalQwenConfig : QwenChatClientConfig { }

        [Fact]
        public void AConfigKeptAsItsBaseTypeBuildsItsRealTypeFromAnotherAssembly()
        {
            // CopyAs stores the config under its base type, yet the factory still has to build the
            // subtype declared in this test assembly.
            var stored = new LocalQwenConfig { Url = servers.OpenAiUrl, Model = "qwen-test", ApiKey = "key" }.CopyAs<ChatClientConfig>();
            var wrapper = AIHelperFactory.Instance.CreateChatClientWrapper(stored);
            Assert.Equal("You said: hi", string.Concat(wrapper.GetReplyUseStream("hi").Select(p => p.Message.Content)));
        }
    }
}
