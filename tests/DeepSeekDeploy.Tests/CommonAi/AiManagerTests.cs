using Common.Ai;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.AI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AI.RAG.Models;
using Xunit;

namespace DeepSeekDeploy.Tests.CommonAi
{
    /// <summary>
    /// Tests that use AiManager.Instance, GlobalConfig or the Ollama address the code names
    /// (localhost:11434) join this collection, so they never run at the same time.
    /// </summary>
    [CollectionDefinition("AiManager")]
    public class AiManagerCollection { }

    [Collection("AiManager")]
    public class AiManagerTests
    {
        // AiManager talks to the Ollama server at the address it names, localhost:11434.
        private const int OllamaPort = 11434;

        /// <summary>
        /// This one shared instance carries fields from test to test, which is why the collection
        /// runs them one at a time.
        /// </summary>
        private static AiManager Ai => AiManager.Instance;

        // Sends one user message the way SendUserMessageViewModel.SendMethod does.
        private static async Task<(string received, string forwarded, List<bool> succeeded, bool finished)> SendAsync(string text, Action<string> onPiece = null)
        {
            var received = "";
            var forwarded = "";
            var succeeded = new List<bool>();
            bool finished = false;
            // The callbacks are replaced on every send, so an earlier test's callbacks are never
            // called.
            Ai.MessageAction = s => forwarded += s;
            Ai.SucceedAction = ok => succeeded.Add(ok);
            // The user message goes into the shared list before the call, as in the view model.
            Ai.chatMessages.Add(Ai.GetUserMessages(text));
            await Ai.GetStreamingResponseAsync(Ai.IChatClient, Ai.chatMessages, s => { received += s; onPiece?.Invoke(s); }, () => finished = true);
            return (received, forwarded, succeeded, finished);
        }

        [Fact]
        public async Task Chat_StreamsTheLocalModelsReply()
        {
            using (new OllamaStandIn(OllamaPort))
            {
                // Resets the prompt in case an earlier test set an agent's.
                GlobalConfig.PromptWord = GlobalConfig.DefaultPromptWord;
                Ai.InitializeChat("deepseek-r1:1.5b");
                var r = await SendAsync("hello there");

                Assert.Equal("<think>The user asked: hello there</think>You said: hello there", r.received);
                // Every piece passed to the callback also goes to MessageAction.
                Assert.Equal(r.received, r.forwarded);
                Assert.Equal(new[] { true }, r.succeeded);
                Assert.True(r.finished);
                // InProduction is false again once the reply ends.
                Assert.False(Ai.InProduction);
            }
        }

        [Fact]
        public async Task Stop_MidReply_EndsTheStreamAndReportsTrue()
        {
            using (new OllamaStandIn(OllamaPort))
            {
                Ai.InitializeChat("deepseek-r1:1.5b");
                // Cancelling on the first piece leaves only "<think>". A stop still reports
                // success.
                var r = await SendAsync("one two three four five six", s => Ai.cts.Cancel());

                Assert.Equal("<think>", r.received);
                Assert.Equal(new[] { true }, r.succeeded);
                Assert.False(Ai.InProduction);
            }
        }

        [Fact]
        public async Task NoClient_OrUnreachableServer_ReportsFailure()
        {
            // With no client, a fixed failure text is sent and false is reported.
            Ai.IChatClient = null;
            var r = await SendAsync("hi");
            Assert.Equal("连接模型失败", r.received);
            Assert.Equal(new[] { false }, r.succeeded);

            // A client whose server is down: the error is reported, not thrown.
            Ai.IChatClient = new Common.Ai.Services.LocalLLMService().GetChatClient("http://127.0.0.1:" + OllamaStandIn.FreePort() + "/", "m", null);
            r = await SendAsync("hi");
            Assert.Equal("获取失败", r.received);
            Assert.Equal(new[] { false }, r.succeeded);
            // The finish callback is not called on failure.
            Assert.False(r.finished);
        }

        [Fact]
        public void Trim_KeepsLastFourTurns_ThenSystemMessages()
        {
            var system = Ai.GetSystemChatMessages("prompt");
            var turns = Enumerable.Range(1, 6).Select(i => i % 2 == 1 ? Ai.GetUserMessages("u" + i) : Ai.GetAssistantMessages("a" + i)).ToList();
            var rag = Ai.GetSystemChatMessages("rag");
            // Order: system, u1, a2, u3, a4, u5, rag, a6.
            var messages = new[] { system }.Concat(turns.Take(5)).Concat(new[] { rag, turns[5] }).ToList();

            // The last four non-system messages stay in order (u3, a4, u5, a6), then the system
            // messages in their original order.
            Assert.Equal(turns.Skip(2).Concat(new[] { system, rag }), Ai.TrimMessagesToMaxSize(messages));
        }

        [Fact]
        public void Agent_StartsAConversationWithItsPrompt_AndNewDialogueClearsIt()
        {
            // As AppLeftViewModel.NewAgentDialogue and NewDialogueEntity do.
            var agent = GlobalConfig.Agents.First();
            GlobalConfig.PromptWord = agent.Content;
            GlobalConfig.PromptWordChanged?.Invoke(agent.Content, agent.Name, agent.Description);
            // The list starts again with the prompt as its one system message.
            Ai.ClearChatMessageList(GlobalConfig.PromptWord);

            Assert.Equal((agent.Name, agent.Description), (GlobalConfig.AgentName, GlobalConfig.AgentDescription));
            Assert.Equal(agent.Content, Ai.chatMessages.Single(m => m.Role == ChatRole.System).Text);

            // As AppLeftViewModel.AddDialogueMethod does.
            GlobalConfig.PromptWord = GlobalConfig.DefaultPromptWord;
            // Null arguments clear the agent's name and description.
            GlobalConfig.PromptWordChanged?.Invoke(null, null, null);
            Assert.Null(GlobalConfig.AgentName);
            Assert.Null(GlobalConfig.AgentDescription);
        }

        [Fact]
        public async Task RagData_GroundsOnlyOnCloseMatches()
        {
            // A new database file per run; the finally deletes it.
            string dbFile = Path.Combine(Path.GetTempPath(), "commonai-rag-" + Guid.NewGuid().ToString("N") + ".db");
            using (new OllamaStandIn(OllamaPort))
            {
                try
                {
                    // Built the way RepositoryListViewModel.AddRepositoryMethod builds it.
                    IRAGService service = new RAGFactory().CreateSqliteRAGService(dbFile);
                    await service.InitAsync();
                    var modelConfig = new ModelConfig()
                    {
                        TextTokenSpliterConfigInstance = new SimpleTextTokenSpliterConfig() { MaxTokens = 450, OverlapTokens = 50 },
                        TokenizerConfigInstance = Ai.huggingFaceTokenizer,
                        VectorizerConfigInstance = Ai.openAITextVectorizer
                    };
                    var repository = new Repository() { Name = "kb", Description = "kb", EmbedName = "20251213010101_kb", ModelCfg = JsonConvert.SerializeObject(modelConfig) }.Init();
                    await service.AddRepository(repository);
                    async Task AddDoc(string content)
                    {
                        var doc = new Doc() { Name = "d", Content = content, RepositoryId = repository.Id, DocType = ".txt", FileSize = content.Length }.Init();
                        await service.AddDocAsync(doc);
                        await service.DocEmbeddingAsync(doc.Id);
                    }
                    Ai.RAGService = service;
                    Ai.Repository = repository;

                    const string fact = "The office opens at nine in the morning";
                    const string prefix = "请参考以下内容进行回答:";
                    await AddDoc(fact);
                    // One to three matches: only the first counts.
                    Assert.Equal(prefix + fact, (await Ai.GetRagData(fact)).Text);
                    // Unrelated words have no close match, so nothing is added.
                    Assert.Null(await Ai.GetRagData("zebra quantum xylophone"));

                    // More than three matches: the top three must all be close, or nothing is used.
                    await AddDoc(fact);
                    await AddDoc("Bananas are yellow fruit rich in potassium");
                    await AddDoc("Quarterly tax forms are due in April");
                    // Only two of the four documents match, so the top three include an unrelated
                    // one and nothing is used.
                    Assert.Null(await Ai.GetRagData(fact));

                    // A third copy makes the top three all close matches.
                    await AddDoc(fact);
                    var grounded = await Ai.GetRagData(fact);
                    Assert.Equal(ChatRole.System, grounded.Role);
                    // The three texts are joined after the prefix with no separator.
                    Assert.Equal(prefix + fact + fact + fact, grounded.Text);
                }
                finally
                {
                    Ai.RAGService = null;
                    Ai.Repository = null;
                    // Pooled SQLite connections keep the file open, so they are cleared before the
                    // delete.
                    SqliteConnection.ClearAllPools();
                    try { File.Delete(dbFile); } catch { }
                }
            }
        }
    }
}
