/*
 * Holds one shared chat session for the process: a chat client, a message history that starts with
 * a system prompt, and an optional retrieval service bound to a repository. Callers pick a client
 * through InitializeChat or UpdateModelClient, then build or reset the history. They can ask
 * GetRagData for a system message built from matching content, then pass a client and messages to
 * GetStreamingResponseAsync. That method trims the messages and relays each streamed chunk through
 * callbacks. The Repository setter frees retrieval data of a repository being replaced, and
 * cancellation and InProduction live on the shared instance, so they reflect the most recently
 * started stream.
 */
using Common.Ai.Services;
using Microsoft.Extensions.AI;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AI.RAG.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Ai
{
    public class AiManager
    {
        public Action<string> MessageAction { get; set; }
        public Action<bool> SucceedAction { get; set; }
        public bool InProduction { get; set; }
        /// <summary>
        /// Replaced on each GetStreamingResponseAsync call, so a caller must read this property
        /// after the stream starts to cancel it.
        /// </summary>
        public CancellationTokenSource cts { get; set; } = new CancellationTokenSource();
        public List<ChatMessage> chatMessages { get; set; } = new List<ChatMessage>();
        private Repository repository = null;

        /// <summary>
        /// The private constructor plus the Lazy field make Instance the only object of this class,
        /// created on first access; methods below use Instance and this interchangeably for that
        /// reason.
        /// </summary>
        private AiManager() { }
        public static AiManager Instance { get { return _instance.Value; } }
        private static readonly Lazy<AiManager> _instance = new Lazy<AiManager>(() => new AiManager());


        IChatClient GetLocalChatClient(string model)
        {
            var ollamaService = new LocalLLMService();
            // The local endpoint takes no key, so null is passed.
            return ollamaService.GetChatClient("http://localhost:11434/", model, null);
        }
        IChatClient GetOpenAiChatClient()
        {
            var OpenAiService = new OpenAiLLMService();
            return OpenAiService.GetChatClient("https://api.deepseek.com", "deepseek-chat", "<DEEPSEEK_API_KEY>");
        }
        IChatClient GetKDXFChatClient()
        {
            var OpenAiService = new OpenAiLLMService();
            return OpenAiService.GetChatClient("https://spark-api-open.xf-yun.com/v1", "generalv3", "<SPARK_API_KEY>");
        }

        public string ModelName { get; set; }
        public IChatClient IChatClient { get; set; }

        public void InitializeChat(string model)
        {
            // Resets the history to a single system message holding GlobalConfig.PromptWord before
            // switching to the local client.
            Instance.chatMessages.Clear();
            Instance.chatMessages.Add(new ChatMessage(ChatRole.System, GlobalConfig.PromptWord));
            Instance.IChatClient = GetLocalChatClient(model);
        }


        IChatClient GetSparkUltraChatClient()
        {
            return new OpenAiLLMService().GetChatClient("https://spark-api-open.xf-yun.com/v1", "4.0Ultra", "<SPARK_ULTRA_API_KEY>"); 
        }
        IChatClient GetDeepSeekChatClient()
        {
            return new OpenAiLLMService().GetDirectChatClient("https://api.deepseek.com/v1", "deepseek-chat", "<DEEPSEEK_V1_API_KEY>");
        }



        public IRAGService RAGService { get; set; }

        public Repository Repository
        {
            get { return repository; }
            // A null value frees the old repository's retrieval data; a repository with the same
            // Id keeps the existing object and frees nothing; a different Id frees the old data
            // and then stores the new one.
            set
            {
                if (value == null)
                {
                    if (repository != null)
                    {
                        if (RAGService != null)
                            DeleteRagData(repository.Id);
                    }
                    repository = value;
                }
                else
                {
                    if (repository == null)
                    {
                        repository = value;
                    }
                    else
                    {
                        if (value.Id != repository.Id)
                        {
                            if (RAGService != null)
                                DeleteRagData(repository.Id);
                            repository = value;
                        }
                    }
                }
            }
        }

        private void DeleteRagData(string ID)
        {
            if (string.IsNullOrWhiteSpace(ID))
                return;
            // Freeing runs in the background without being awaited, so the setter returns before
            // the data is released.
            Task.Run(async () =>
            {
                await RAGService.FreeAsync(ID);
            });
        }

        public HuggingFaceTokenizerConfig huggingFaceTokenizer
        {
            get
            {
                // Resolved against the entry assembly's folder on every read, and each read
                // returns a new config object.
                string startupPath = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                // 拼接文件路径，指向 tokenizers 文件夹  
                string filePath = Path.Combine(startupPath, "tokenizers", "multilingual-e5-large-tokenizer.json");
                return new HuggingFaceTokenizerConfig()
                    {
                        ModelFile = filePath,
                    };
            }
        }
        //apiurl：向量化服务  http://127.0.0.1:11434/v1/embeddings
        public OpenAITextVectorizerConfig openAITextVectorizer
        {
            get
            {
                return new OpenAITextVectorizerConfig()
                    {
                        Model = "intfloat-multilingual-e5-large-instruct",
                        ApiUrl = "http://127.0.0.1:11434/v1/embeddings"
                    };
            }
        }

        public async Task<ChatMessage> GetRagData(string text)
        {
            // Without a service or a chosen repository there is no grounding.
            if (RAGService == null || Repository == null)
                return null;

            var ret = await Task.Run(async () =>
            {
                // Asks for at most 10 matches for the given text in the current repository.
                return await RAGService.MatchEmbedAsync(Repository.Id, text, 10);
            });
            // Both branches require similarity strictly above 0.85; anything else yields null.
            const double THRESHOLD = 0.85;
            if (ret != null && ret.Count() > 0)
            {
                if (ret.Count() > 3)
                {
                    // With more than three matches, the first three returned must all pass; for
                    // example 0.9, 0.88 and 0.8 gives null even if later matches are high.
                    if (ret.Take(3).All(r => r.Similarity > THRESHOLD))
                    {
                        // The three contents are joined with no separator and prefixed with a
                        // fixed instruction.
                        string result = string.Join("", ret.Take(3).Select(r => r.Content.ToString()));
                        return new ChatMessage(ChatRole.System, "请参考以下内容进行回答:" + result);
                    }
                    return null;
                }
                else
                {
                    // With one to three matches only the first one is checked and used.
                    if (ret.First().Similarity > THRESHOLD)
                    {
                        return new ChatMessage(ChatRole.System, "请参考以下内容进行回答:" + ret.First().Content);
                    }
                    return null;
                }
            }
            return null;
        }

        public void UpdateModelClient(string model, IChatClient chat = null, bool LocalModel = true)
        {
            // When LocalModel is true the chat argument is ignored; when false and chat is null,
            // the current client is kept.
            if (LocalModel)
            {
                Instance.IChatClient = GetLocalChatClient(model);
            }
            else
            {
                if (chat != null)
                {
                    Instance.IChatClient = chat;
                }
            }
        }
        public void SetMessageList<T>(IEnumerable<T> newItems) where T : ChatMessage
        {
            // 直接替换列表
            Instance.chatMessages.Clear();
            // The prompt is always inserted first, so a system message inside newItems would
            // follow it as a second system entry.
            Instance.chatMessages.Add(new ChatMessage(ChatRole.System, GlobalConfig.PromptWord));
            foreach (var item in newItems)
            {
                Instance.chatMessages.Add(item);
            }
        }
        /// <summary>
        /// Builds a fresh two-message list and leaves chatMessages untouched.
        /// </summary>
        public IEnumerable<ChatMessage> GetSystemChatMessagesList(string _SendMessage)
        {
            return new List<ChatMessage>
            {
                new ChatMessage(ChatRole.System, GlobalConfig.PromptWord),
                new ChatMessage(ChatRole.User, _SendMessage)
            };
        }
        public ChatMessage GetSystemChatMessages(string _SendMessage)
        {
            return new ChatMessage(ChatRole.System, _SendMessage);
        }
        public ChatMessage GetUserMessages(string _SendMessage)
        {
            return new ChatMessage(ChatRole.User, _SendMessage);
        }
        public ChatMessage GetAssistantMessages(string _SendMessage)
        {
            return new ChatMessage(ChatRole.Assistant, _SendMessage);
        }

        /// <summary>
        /// Always returns the client from GetKDXFChatClient, built anew on each call.
        /// </summary>
        public IChatClient GetChatClient()
        {
            return Instance.GetKDXFChatClient();
        }

        /// <summary>
        /// Unlike the other resets, the system text comes from the argument rather than
        /// GlobalConfig.
        /// </summary>
        public void ClearChatMessageList(string promptWord)
        {
            Instance.chatMessages.Clear();
            Instance.chatMessages.Add(new ChatMessage(ChatRole.System, promptWord));
        }

        public IEnumerable<ChatMessage> TrimMessagesToMaxSize(IEnumerable<ChatMessage> messages)
        {
            var list = messages.Where(e=>e.Role != ChatRole.System).ToList();
            var systems = messages.Where(e => e.Role == ChatRole.System).ToList();

            // Keeps only the last four non-system messages; with six user and assistant messages
            // and two system ones, the first two are dropped.
            while (list.Count > 4)
            {
                list.RemoveAt(0);
            }
            // System messages are placed after the kept conversation, so the returned order
            // differs from the input.
            return list.Concat(systems);
        }

        public async Task GetStreamingResponseAsync(IChatClient chatClient, IEnumerable<ChatMessage> messages,
            Action<string> onMessageReceived, Action onSucceed, Action loadAction = null, CancellationToken cancellationToken = default)
        {
            // Sets the process-wide protocol for ServicePointManager connections to TLS 1.2 on
            // every call.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // A new source is made on every call, so Cancel() on Instance.cts only ever reaches
            // the reply now being streamed. The token passed in by the caller is linked to it.
            Instance.cts = new CancellationTokenSource();
            // The client checked is the one the reply is requested from.
            if (chatClient == null)
            {
                // On a missing client onSucceed is never called and InProduction is left
                // unchanged.
                onMessageReceived?.Invoke("连接模型失败");
                Instance.SucceedAction?.Invoke(false);
                return;
            }
            else
            {
                messages = TrimMessagesToMaxSize(messages);
                Instance.cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                // The request uses the linked source's token, so cancelling either Instance.cts or
                // the caller's token stops the stream.
                var streamingResponse = chatClient.GetStreamingResponseAsync(messages, cancellationToken: Instance.cts.Token);

                Instance.InProduction = true;
                try
                {
                    await foreach (var item in streamingResponse)
                    {
                        Instance.cts.Token.ThrowIfCancellationRequested();// 检查是否已取消
                        // For each chunk, loadAction runs first, then the per-call callback, then
                        // the shared MessageAction.
                        loadAction?.Invoke();
                        onMessageReceived?.Invoke(item.Text);
                        Instance.MessageAction?.Invoke(item.Text);
                        System.Diagnostics.Debug.WriteLine(item.Text);
                    }
                    onSucceed?.Invoke();
                    Instance.SucceedAction?.Invoke(true);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is reported to SucceedAction as success, but onSucceed is not
                    // called.
                    Instance.SucceedAction?.Invoke(true);
                }
                catch (Exception)
                {
                    // Any other failure sends a fixed text through onMessageReceived and reports
                    // false.
                    onMessageReceived?.Invoke("获取失败");
                    Instance.SucceedAction?.Invoke(false);
                }
                finally
                {
                    // Runs on every outcome of the streaming loop, so InProduction is true only
                    // while chunks are being read.
                    Instance.InProduction = false;
                }
            }
        }
    }

}   
