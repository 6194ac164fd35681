/*
 * Base for chat clients, where a subclass supplies only the raw streamed reply for one request. It
 * keeps two message lists, user-supplied context and the running history, and builds from them the
 * context sent with each request under a character budget. Each streamed reply runs under one
 * lock: it stores a fresh cancellation source, records the user message and an empty assistant
 * message in history, and fills that assistant message chunk by chunk as the caller enumerates.
 * Non-streaming calls are built on the stream, so every reply goes through the same lock and
 * history recording.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls
{
    /// <summary>
    /// 聊天客户端基类。
    /// </summary>
    /// <typeparam name="TConfig">聊天客户端的配置类型。</typeparam>
    public abstract class ChatClientBase<TConfig> : IChatClient
        where TConfig : ChatClientConfig, new()
    {
        /// <summary>
        /// Lock taken by GetReplyUseStream for the whole enumeration, so a second reply on the same
        /// client waits until the first stream is fully read or disposed.
        /// </summary>
        protected object ChatLockObject { get; } = new object();

        /// <summary>
        /// 获取聊天客户端的配置对象。
        /// </summary>
        public virtual TConfig Config { get; private set; } = new TConfig();

        /// <summary>
        /// 获取聊天客户端的配置对象。
        /// </summary>
        ChatClientConfig IChatClient.Config => Config;

        /// <summary>
        /// 获取或设置取消令牌源。
        /// </summary>
        protected virtual CancellationTokenSource CancellationTokenSource { get; set; }

        /// <summary>
        /// 获取用户指定的消息内容。
        /// </summary>
        public virtual ChatMessageCollection CustomMessageContext { get; } = new ChatMessageCollection();

        /// <summary>
        /// 获取历史消息内容。
        /// </summary>
        public virtual ChatMessageCollection HistoryMessageContext { get; } = new ChatMessageCollection();

        /// <summary>
        /// 获取或设置聊天消息上下文的最大字符数量，默认值为8192。
        /// 小于等于0表示不会上传上下文消息。
        /// </summary>
        public virtual int MessageContextCharsMaxCount { get; set; } = 8*1024;

        /// <summary>
        /// 获取或者设置是否可以携带历史消息上下文，默认值为true。
        /// </summary>
        public virtual bool EnabledHistoryMessageContext { get; set; } = true;

        /// <summary>
        /// 获取聊天客户端实际请求时的消息上下文。
        /// </summary>
        public virtual ChatMessageCollection RequestMessageContext
        {
            // Builds a new collection on every read: custom messages first, in order, then as many
            // of the newest history messages as still fit the shared character budget.
            get
            {
                // A budget of zero or less sends no context at all, custom messages included.
                if (this.MessageContextCharsMaxCount <= 0)
                {
                    return new ChatMessageCollection();
                }
                var msgcol = new ChatMessageCollection();
                var charscount = 0;

                // Custom messages use the budget first, so they can leave little or no room for
                // history.
                foreach (var item in this.CustomMessageContext)
                {
                    // Blank messages are skipped and cost nothing; this also skips the empty
                    // assistant placeholder that GetReplyUseStream adds before a reply arrives.
                    if (string.IsNullOrWhiteSpace(item.Content))
                    {
                        continue;
                    }

                    // Stops at the first message that would overflow rather than trying later
                    // shorter ones: with budget 8192 and custom messages of 5000, 4000 and 100
                    // characters, only the first is sent.
                    if (charscount + item.Content.Length > this.MessageContextCharsMaxCount)
                    {
                        break;
                    }
                    msgcol.Add(item);
                    charscount += item.Content.Length;
                }

                // History is walked newest first so that, when the budget runs out, the oldest
                // messages are the ones dropped, and one long message cuts off everything older.
                if (EnabledHistoryMessageContext)
                {
                    // Fixed insert position right after the custom messages.
                    var hcount = msgcol.Count;
                    foreach (var item in this.HistoryMessageContext.Reverse())
                    {
                        if (string.IsNullOrWhiteSpace(item.Content))
                        {
                            continue;
                        }

                        if (charscount + item.Content.Length > this.MessageContextCharsMaxCount)
                        {
                            break;
                        }

                        // Inserting each older message at the same position puts it before the
                        // newer ones: history A, B, C is visited as C, B, A and ends up as A, B,
                        // C.
                        msgcol.Insert(hcount, item);
                        charscount += item.Content.Length;
                    }
                }

                return msgcol;
            }
        }

        /// <summary>
        /// 新行字符串。
        /// </summary>
        public virtual string NewLine => "\n";

        /// <summary>
        /// Context plus the request message, unless the context already holds a message with the
        /// same ID; GetReplyUseStream puts a clone with that ID into history first, so the message
        /// is not sent twice when it fits the budget.
        /// </summary>
        protected virtual IEnumerable<ChatMessage> GetAllSendMessages(ChatRequest request)
        {
            var list = RequestMessageContext.ToList();
            if (list.Where(p => p.ID == request.Message.ID).Count() == 0)
            {
                list.Add(request.Message);
            }
            return list;
        }

        /// <summary>
        /// Copies every key of the base-typed config into a new TConfig before the typed Init.
        /// </summary>
        void IChatClient.Init(ChatClientConfig config)
        {
            Init(config.CopyAs<TConfig>());
        }

        /// <summary>
        /// 根据配置对象初始化聊天客户端对象。
        /// </summary>
        /// <param name="config">聊天客户端的配置对象。</param>
        public virtual void Init(TConfig config)
        {
            // Null is rejected before any setting is copied.
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            // Merges keys into the existing Config: keys present only in the current config keep
            // their values and are not cleared.
            this.Config.CopyFrom(config);
        }

        /// <summary>
        /// 根据聊天消息获取回复结果。
        /// </summary>
        /// <param name="content">指定的聊天消息内容。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual ChatResponse GetReply(string content)
        {
            // Blocks the calling thread until the whole stream has been read; Task.Result wraps a
            // thrown exception in an AggregateException.
            return GetReplyAsync(content).Result;
        }
        
        /// <summary>
        /// 根据聊天消息获取回复结果。
        /// </summary>
        /// <param name="content">指定的聊天消息内容。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual Task<ChatResponse> GetReplyAsync(string content)
        {
            // A plain string is always sent with the user role.
            return GetReplyAsync(new ChatMessage()
                { Content = content, Role = ChatRole.User });
        }

        /// <summary>
        /// 根据聊天消息获取回复结果。
        /// </summary>
        /// <param name="message">指定的聊天消息。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual ChatResponse GetReply(ChatMessage message)
        {
            // Blocks until the whole streamed reply is gathered.
            return GetReplyAsync(message).Result;
        }

        /// <summary>
        /// 根据聊天请求获取回复结果。
        /// </summary>
        /// <param name="request">使用的聊天请求对象。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual ChatResponse GetReply(ChatRequest request)
        {
            // Blocks until the whole streamed reply is gathered.
            return GetReplyAsync(request).Result;
        }

        /// <summary>
        /// 根据聊天消息获取回复结果。
        /// </summary>
        /// <param name="message">指定的聊天消息。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual Task<ChatResponse> GetReplyAsync(ChatMessage message)
        {
            // CreateRequest copies the content into a new message, so the request carries a new ID
            // and not the caller's.
            return GetReplyAsync(CreateRequest(message));
        }

        /// <summary>
        /// 根据聊天请求获取回复结果。
        /// </summary>
        /// <param name="request">使用的聊天请求对象。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual Task<ChatResponse> GetReplyAsync(ChatRequest request)
        {
            // Gathers the streamed chunks into one response; the builders and response are created
            // before the task starts and used only inside it.
            var res = new ChatResponse();
            var sb = new System.Text.StringBuilder();
            var rsb = new System.Text.StringBuilder();
            // The stream, and with it the client lock, is read on a thread-pool thread.
            return Task.Run(() =>
            {
                foreach (var ac in GetReplyUseStream(request))
                {
                    res.Message.Role = ac.Message.Role;
                    // Token usage keeps the largest value seen across chunks instead of summing
                    // them, e.g. chunks reporting 10, 25, 25 give 25.
                    if (ac.UsageTokens > res.UsageTokens)
                    {
                        res.UsageTokens = ac.UsageTokens;
                    }
                    // Text is appended only from successful chunks; the message state is taken
                    // from the last successful one.
                    if (ac.Success)
                    {
                        res.MessageState = ac.MessageState;
                        rsb.Append(ac.Message.ReasoningContent);
                        sb.Append(ac.Message.Content);
                    }
                    else
                    {
                        // On the first failed chunk the text gathered so far is returned with the
                        // error, and leaving the foreach disposes the stream, which releases the
                        // lock.
                        res.ErrorMessage = ac.ErrorMessage;
                        res.Message.ReasoningContent = rsb.ToString();
                        res.Message.Content = sb.ToString();
                        res.Success = false;
                        return res;
                    }
                }

                // Reached only when every chunk succeeded, including a stream with no chunks,
                // which gives an empty successful reply.
                res.Message.ReasoningContent = rsb.ToString();
                res.Message.Content = sb.ToString();
                res.Success = true;
                return res;
            });
        }

        /// <summary>
        /// 使用流的方式根据聊天消息获取回复结果。
        /// </summary>
        /// <param name="content">指定的聊天消息内容。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual IEnumerable<ChatResponse> GetReplyUseStream(string content)
        {
            // A plain string is always sent with the user role.
            return GetReplyUseStream(new ChatMessage() { 
                Content = content, Role = ChatRole.User 
            });
        }

        /// <summary>
        /// 使用流的方式根据聊天消息获取回复结果。
        /// </summary>
        /// <param name="message">指定的聊天消息。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual IEnumerable<ChatResponse> GetReplyUseStream(ChatMessage message)
        {
            // Goes through CreateRequest, so the message gets a new ID.
            return GetReplyUseStream(CreateRequest(message));
        }

        /// <summary>
        /// 使用流的方式根据聊天请求获取回复结果。
        /// </summary>
        /// <param name="request">使用的聊天请求对象。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        public virtual IEnumerable<ChatResponse> GetReplyUseStream(ChatRequest request)
        {
            // The iterator holds this lock across each yield, so it stays held until the caller
            // finishes or disposes the enumeration; nothing below runs until the first MoveNext.
            lock (ChatLockObject)
            {
                // The source of the previous request, which ended under this lock, is released.
                this.CancellationTokenSource?.Dispose();
                // Stored so that Cancel, called from another thread, can reach the source of the
                // reply in progress.
                var cts = CancellationTokenSource = new CancellationTokenSource();
                // The request message is recorded in history as a user message whatever role the
                // caller gave it.
                request.Message.Role = ChatRole.User;
                // The clone keeps the message ID, which is how GetAllSendMessages recognises it in
                // the context.
                this.HistoryMessageContext.Add(request.Message.Clone());
                // Placeholder answer added before the core runs and filled in as chunks arrive, so
                // history already holds the partial reply while the stream is read.
                var resMsg = this.HistoryMessageContext.Add(ChatRole.Assistant, "");
                foreach (var c in GetReplyUseStreamCore(request, cts.Token))
                {
                    // Text from every chunk is appended, failed ones too, and the role is whatever
                    // the last chunk reported.
                    resMsg.ReasoningContent += c.Message.ReasoningContent;
                    resMsg.Content += c.Message.Content;
                    resMsg.Role = c.Message.Role;
                    yield return c;
                }
            }
        }

        /// <summary>
        /// 根据聊天请求针对内核实现流响应。
        /// </summary>
        /// <param name="request">聊天请求对象。</param>
        /// <param name="cancelToken">取消令牌。</param>
        /// <returns>返回聊天客户端的回复结果。</returns>
        protected abstract IEnumerable<ChatResponse> GetReplyUseStreamCore(ChatRequest request, CancellationToken cancelToken);

        /// <summary>
        /// 取消正在执行的聊天回复操作。
        /// </summary>
        public virtual void Cancel()
        {
            // Cancels, disposes and clears the source, so the next reply does not dispose it
            // again; any exception from Cancel or Dispose is swallowed.
            if (this.CancellationTokenSource != null)
            {
                try
                {
                    this.CancellationTokenSource.Cancel();
                    this.CancellationTokenSource.Dispose();
                    CancellationTokenSource = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 获取所有格式化后的消息。
        /// 第一次为用户指定的消息。
        /// </summary>
        /// <returns>返回格式化后的消息集合。</returns>
        public virtual string[] GetAllFormatMessages()
        {
            // Formats all messages as "[Role] Content", custom first then history, with no
            // character budget and blank messages included.
            var sendMsgs =
                CustomMessageContext.Select(p => $"[{p.Role}] {p.Content}");
            var hisMsgs =
                HistoryMessageContext.Select(p => $"[{p.Role}] {p.Content}");
            return sendMsgs.Concat(hisMsgs).ToArray();
        }

        /// <summary>
        /// 新建会话，清空历史消息。
        /// </summary>
        public virtual void NewChat()
        {
            // Only history is cleared; custom context messages stay.
            HistoryMessageContext.Clear();
        }

        /// <summary>
        /// 创建一个新的聊天请求对象。
        /// </summary>
        /// <param name="message">聊天消息对象。</param>
        /// <returns>返回新的聊天请求对象。</returns>
        protected virtual ChatRequest CreateRequest(ChatMessage message)
        {
            // The request's message is a new one with its own ID; its parameters start empty.
            return new ChatRequest()
            {
                Message =
                {
                    ReasoningContent = message.ReasoningContent,
                    Content = message.Content,
                    Role = message.Role
                }
            };
        }

        /// <summary>
        /// 获取最大Token数量。
        /// </summary>
        protected virtual int GetMaxTokens(ChatRequest request)
        {
            // Precedence is the request's MaxTokens, then the config's, then 1024.
            if (request.Parameters.MaxTokens.HasValue)
            {
                return request.Parameters.MaxTokens.Value;
            }

            if (this.Config.MaxTokens.HasValue)
            {
                return this.Config.MaxTokens.Value;
            }

            return 1024;
        }

        /// <summary>
        /// 判断是否为取消异常。
        /// </summary>
        /// <param name="ex">要判断的异常对象。</param>
        /// <returns>如果是则返回true，否则返回false。</returns>
        protected virtual bool IsCancelException(Exception ex)
        {
            // Only the exception and its direct inner exception are checked: an AggregateException
            // wrapping a TaskCanceledException counts, a cancellation nested two levels deep does
            // not.
            if (ex == null)
            {
                return false;
            }
            if (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                return true;
            }

            if (ex.InnerException is TaskCanceledException || ex.InnerException is OperationCanceledException)
            {
                return true;
            }
            return false;
        }
    }
}
