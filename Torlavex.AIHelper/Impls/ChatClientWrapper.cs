/*
 * Gives callers one stable chat object whose inner client can be swapped while the program runs.
 * Every property and call is forwarded to the single held IChatClient, so the wrapper keeps no
 * conversation state of its own. Init runs from the constructor and from ChangeAI. It either
 * reconfigures the current client or builds a new one from the config. When it builds a new one,
 * it carries over the character limit, the history switch, and the custom and history contexts, so
 * the conversation survives a change of provider.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls
{
    public class ChatClientWrapper : IChatClientWrapper
    {
        /// <summary>
        /// Set by the first Init call from the constructor and replaced only in Init; every member
        /// below reads it without a null check.
        /// </summary>
        private IChatClient _chatClient;

        public ChatClientConfig Config => _chatClient.Config;

        public ChatMessageCollection CustomMessageContext => _chatClient.CustomMessageContext;

        public ChatMessageCollection HistoryMessageContext => _chatClient.HistoryMessageContext;

        public ChatMessageCollection RequestMessageContext => _chatClient.RequestMessageContext;

        /// <summary>
        /// This value and EnabledHistoryMessageContext live on the inner client; Init copies both
        /// onto a replacement client, so settings made here survive ChangeAI.
        /// </summary>
        public int MessageContextCharsMaxCount { get => _chatClient.MessageContextCharsMaxCount; set => _chatClient.MessageContextCharsMaxCount = value; }

        public bool EnabledHistoryMessageContext { get => _chatClient.EnabledHistoryMessageContext; set => _chatClient.EnabledHistoryMessageContext = value; }

        public string NewLine => _chatClient.NewLine;

        public ChatClientWrapper(ChatClientConfig config)
        {
            this.Init(config);
        }

        public void Cancel()
        {
            _chatClient.Cancel();
        }

        public string[] GetAllFormatMessages()
        {
            return _chatClient.GetAllFormatMessages();
        }

        public ChatResponse GetReply(string content)
        {
            return _chatClient.GetReply(content);
        }

        public ChatResponse GetReply(ChatMessage message)
        {
            return _chatClient.GetReply(message);
        }

        public ChatResponse GetReply(ChatRequest request)
        {
            return _chatClient.GetReply(request);
        }

        public Task<ChatResponse> GetReplyAsync(string content)
        {
            return _chatClient.GetReplyAsync(content);
        }

        public Task<ChatResponse> GetReplyAsync(ChatMessage message)
        {
            return _chatClient.GetReplyAsync(message);
        }

        public Task<ChatResponse> GetReplyAsync(ChatRequest request)
        {
            return _chatClient.GetReplyAsync(request);
        }

        public IEnumerable<ChatResponse> GetReplyUseStream(string content)
        {
            return _chatClient.GetReplyUseStream(content);
        }

        public IEnumerable<ChatResponse> GetReplyUseStream(ChatMessage message)
        {
            return _chatClient.GetReplyUseStream(message);
        }

        public IEnumerable<ChatResponse> GetReplyUseStream(ChatRequest request)
        {
            return _chatClient.GetReplyUseStream(request);
        }

        public void Init(ChatClientConfig config)
        {
            // The null check comes before the client is touched, so a null config leaves the
            // current client unchanged.
            if (config is null) throw new ArgumentNullException(nameof(config));

            // First call, from the constructor: there is nothing to preserve, so the client is
            // simply created from the config.
            if (this._chatClient is null)
            {
                this._chatClient = config.CreateChatClient();
            }
            else
            {
                // A matching RealTypeString keeps the existing instance and reinitialises it in
                // place instead of rebuilding it.
                if (this._chatClient.Config.RealTypeString == config.RealTypeString)
                {
                    this._chatClient.Init(config);
                }
                else
                {
                    // The old client is kept just long enough to copy its settings and its custom
                    // and history contexts onto the new one; RequestMessageContext is not copied.
                    var oldClient = _chatClient;

                    this._chatClient = config.CreateChatClient();

                    if (oldClient != null)
                    {
                        this._chatClient.MessageContextCharsMaxCount = oldClient.MessageContextCharsMaxCount;
                        this._chatClient.EnabledHistoryMessageContext = oldClient.EnabledHistoryMessageContext;
                        this._chatClient.CustomMessageContext.CopyFrom(oldClient.CustomMessageContext);
                        this._chatClient.HistoryMessageContext.CopyFrom(oldClient.HistoryMessageContext);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same reuse-or-rebuild rules as the constructor.
        /// </summary>
        public void ChangeAI(ChatClientConfig config)
        {
            this.Init(config);
        }

        public void NewChat()
        {
            _chatClient.NewChat();
        }
    }
}
