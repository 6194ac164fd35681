/*
 * Drives an AI chat client to write a document in two stages. First it produces an outline, parsed
 * line by line into the Document; then it writes body text for each outline item. Before each
 * request it trims the shared history to MaxHistoryMessages and refills the custom context with
 * one example user/assistant exchange, taken from the templates or from built-in defaults. The
 * streaming methods are lazy iterators that yield text as it arrives and write results into the
 * Document; each blocking method just drains its streaming counterpart. Cancel sets a flag checked
 * between sections and also cancels the chat client.
 */
using System;
using System.Collections.Generic;
using Torlavex.AIHelper.Ex;
using Torlavex.AIHelper.Models;
using System.Text;

namespace Torlavex.AIHelper.Impls
{
    /// <summary>
    /// 文档创建器基类（核心业务逻辑）
    /// 负责调用 AI 生成大纲、段落内容、完整文档
    /// </summary>
    public class DocumentCreatorBase : IDocumentCreator
    {
        // AI 聊天客户端封装
        protected IChatClientWrapper chatClient;

        // 是否取消生成标记
        protected bool isCancel;

        /// <summary>
        /// 初始化文档创建器
        /// </summary>
        /// <param name="config">AI 客户端配置</param>
        public DocumentCreatorBase(ChatClientConfig config)
        {
            // chatClient is still null here, so ChangeAI creates the wrapper through
            // AIHelperFactory instead of reconfiguring one.
            this.ChangeAI(config);
        }

        // ===================== 配置属性 =====================
        /// <summary>
        /// 最大历史消息保留数量（小于等于 0 表示不保留）
        /// </summary>
        public int MaxHistoryMessages { get; set; }

        /// <summary>
        /// 用户大纲提示词模板
        /// 支持变量：{title} 标题、{description} 描述
        /// </summary>
        public string UserPromptOutlineTemplate { get; set; }

        /// <summary>
        /// AI 大纲回复模板（用于模型上下文）
        /// </summary>
        public string AssistantOutlineResponse { get; set; }

        /// <summary>
        /// 用户正文生成提示词模板
        /// 支持变量：{title} 标题、{description} 描述、{sub_title} 章节名、{max_chars} 最大字数
        /// </summary>
        public string UserPromptContentTemplate { get; set; }

        /// <summary>
        /// AI 正文回复模板（用于模型上下文）
        /// </summary>
        public string AssistantContentResponse { get; set; }


        // ===================== 提示词生成 =====================

        /// <summary>
        /// 获取默认用户大纲提示词（上下文示例）
        /// </summary>
        private string GetUserOutlinePrompt()
        {
            return GetUserTemplate_Outline("中年人如何暴富", "");
        }

        /// <summary>
        /// 获取默认 AI 大纲回复（用于上下文示例）
        /// </summary>
        private string GetAssistantOutlinePrompt()
        {
            // Falls back to the built-in sample when the property is null, empty or whitespace;
            // the sample shows the numbered '#', '##', '###' heading shape the request asks for.
            if (string.IsNullOrWhiteSpace(this.AssistantOutlineResponse))
            {
                return "# 中年人如何暴富\r\n## 1. 中年人的财务规划\r\n### 1.1 理财目标的设定\r\n### 1.2 资产配置与风险管理\r\n## 2. 中年人的创业机会\r\n### 2.1 抓住互联网发展机遇\r\n### 2.2 利用自身经验和技能创业";
            }
            return AssistantOutlineResponse;
        }

        /// <summary>
        /// 获取默认正文提示词（上下文示例）
        /// </summary>
        private string GetUserContentPrompt()
        {
            // The example asks for about 50 characters on one subsection of the fixed topic and is
            // paired with the reply from GetAssistantContentPrompt.
            return GetUserTemplate_Content("中年人如何暴富", "", "资产配置与风险管理", 50);
        }

        /// <summary>
        /// 获取默认 AI 正文回复（上下文示例）
        /// </summary>
        private string GetAssistantContentPrompt()
        {
            if (string.IsNullOrWhiteSpace(this.AssistantContentResponse))
            {
                return "在中年人追求暴富的过程中，分散投资风险显得尤为重要。通过将资金投入不同领域和资产类别，可以有效降低单一投资带来的风险。这种多元化的投资策略有助于平衡收益与风险，为中年人的财务增长提供更稳健的支持。";
            }
            return AssistantContentResponse;
        }


        // ===================== 模板替换 =====================

        /// <summary>
        /// 生成大纲用户提示
        /// </summary>
        private string GetUserTemplate_Outline(string title, string description)
        {
            // Only a null or empty template falls back to the default here; a whitespace-only
            // outline template is used as it stands, unlike the content template.
            if (string.IsNullOrEmpty(this.UserPromptOutlineTemplate))
            {
                return $"帮我写大纲，主题是“{title}”，大纲输出格式严格按以下要求：\r\n{description}\r\n要求使用markdown标题格式输出大纲，输出例子如下：\r\n# 主题\r\n## 1. 第一章标题\r\n### 1.1 第一章第一小节";
            }
            return UserPromptOutlineTemplate.Replace("{title}", title).Replace("{description}", description);
        }

        /// <summary>
        /// 基于文档对象生成大纲提示
        /// </summary>
        private string GetUserTemplate_Outline(Document doc)
        {
            return this.GetUserTemplate_Outline(doc.Title, doc.Description);
        }

        /// <summary>
        /// 生成正文段落用户提示
        /// </summary>
        private string GetUserTemplate_Content(string title, string description, string subTitle, int maxChars)
        {
            if (string.IsNullOrWhiteSpace(this.UserPromptContentTemplate))
            {
                return $"请输出正文段落内容(段落内容前不要包含大纲)，主题“{title}”的章节“{subTitle}”的内容，字数{maxChars}左右，请注意和上下文内容关联，\r\n辅助信息：{description}";
            }
            // Placeholders are replaced one after another, so "{sub_title}: {max_chars}" with
            // subsection "Risk" and 300 becomes "Risk: 300"; text inserted earlier is still
            // subject to later replacements.
            return this.UserPromptContentTemplate.Replace("{title}", title).Replace("{description}", description).Replace("{sub_title}", subTitle).Replace("{max_chars}", maxChars.ToString());
        }

        /// <summary>
        /// 基于文档+章节对象生成正文提示
        /// </summary>
        private string GetUserTemplate_Content(Document doc, OutlineItem outlineItem)
        {
            return this.GetUserTemplate_Content(doc.Title, doc.Description, outlineItem.Title, outlineItem.ContentMaxChars);
        }

        /// <summary>
        /// 重置聊天客户端上下文（根据历史限制自动裁剪）
        /// </summary>
        private void ResetChatClientContext()
        {
            // Negative limits count as zero, which keeps no history at all.
            int maxHistoryMessages = this.MaxHistoryMessages;
            if (maxHistoryMessages < 0)
            {
                maxHistoryMessages = 0;
            }

            if (maxHistoryMessages == 0)
            {
                this.chatClient.HistoryMessageContext.Clear();
            }
            else
            {
                // Drops the oldest messages from the front until the count fits; for example, 5
                // messages with a limit of 3 loses the first two.
                while (this.chatClient.HistoryMessageContext.Count > this.MaxHistoryMessages)
                {
                    this.chatClient.HistoryMessageContext.RemoveAt(0);
                }
            }

            // Emptied every time so the example pair added next replaces the previous example
            // instead of accumulating.
            this.chatClient.CustomMessageContext.Clear();
        }

        /// <summary>
        /// 注入大纲生成上下文
        /// </summary>
        private void AddOutlinePrompt()
        {
            this.ResetChatClientContext();
            // The user example goes in before the assistant example, so the pair reads as one
            // finished exchange ahead of the real request.
            this.chatClient.CustomMessageContext.Add(ChatRole.User, this.GetUserOutlinePrompt());
            this.chatClient.CustomMessageContext.Add(ChatRole.Assistant, this.GetAssistantOutlinePrompt());
        }

        /// <summary>
        /// 注入正文生成上下文
        /// </summary>
        private void AddContentPrompt()
        {
            this.ResetChatClientContext();
            this.chatClient.CustomMessageContext.Add(ChatRole.User, this.GetUserContentPrompt());
            this.chatClient.CustomMessageContext.Add(ChatRole.Assistant, this.GetAssistantContentPrompt());
        }


        // ===================== 公共方法 =====================

        /// <summary>
        /// 清除 AI 上下文历史消息
        /// </summary>
        public virtual void ClearHistoryContext()
        {
            // Unlike ResetChatClientContext, this ignores MaxHistoryMessages and drops all
            // history.
            this.chatClient.HistoryMessageContext.Clear();
        }


        /// <summary>
        /// 【流式】生成大纲
        /// 支持实时返回生成进度
        /// </summary>
        public virtual IEnumerable<string> CreateOutlineUseStream(Document doc)
        {
            // As an iterator, this body runs only when the caller starts enumerating, so the flag
            // is reset then, not at the call.
            this.isCancel = false;
            this.AddOutlinePrompt();
            // The document's line separator is taken from the client so the reply is split below
            // on the same break the client reports.
            doc.NewLine = this.chatClient.NewLine;

            var sb = new StringBuilder();
            var prompt = GetUserTemplate_Outline(doc);
            // The document total becomes this base plus the latest response's figure, so it is
            // overwritten per chunk instead of summed.
            var baseUsageTokens = doc.UsageTokens;

            // AI 流式请求
            foreach (var response in this.chatClient.GetReplyUseStream(prompt))
            {
                // Ends the iterator at once; a partial line still held in sb is not parsed.
                if (response.MessageState == MessageState.Cancel)
                {
                    yield break;
                }

                if (response.Success)
                {
                    doc.UsageTokens = baseUsageTokens + response.UsageTokens;
                    var content = response.Message.Content;
                    // Chunks do not align with lines: complete lines go to the parser and the
                    // trailing fragment waits in sb. For example, chunks "# A\n## 1" and ". B\n"
                    // give the lines "# A" and "## 1. B".
                    var newLineIndex = content.IndexOf(doc.NewLine);

                    // 按行解析标题
                    while (newLineIndex >= 0)
                    {
                        string prefix = content.Substring(0, newLineIndex);
                        sb.Append(prefix);

                        // Only lines the document accepts are echoed, as the formatted title plus
                        // a break; other lines produce no output.
                        if (doc.TryParseLineInsertDocument(sb.ToString()))
                        {
                            yield return doc.GetLastFormatTitle();
                            yield return doc.NewLine;
                        }

                        sb.Clear();
                        content = content.Substring(newLineIndex + doc.NewLine.Length);
                        newLineIndex = content.IndexOf(doc.NewLine);
                    }

                    if (newLineIndex < 0)
                    {
                        sb.Append(content);
                    }
                }
                else
                {
                    // A failed response aborts with DocumentCreateException; entries parsed before
                    // it stay in the document.
                    throw new DocumentCreateException(response.ErrorMessage);
                }
            }

            // 解析剩余内容
            if (sb.Length > 0 && doc.TryParseLineInsertDocument(sb.ToString()))
            {
                yield return doc.GetLastFormatTitle();
                yield return doc.NewLine;
            }
        }

        /// <summary>
        /// 生成大纲（阻塞式）
        /// </summary>
        public virtual void CreateOutline(Document doc)
        {
            // The loop only drives the iterator: the outline lands in doc as a side effect, and
            // exceptions surface here.
            foreach (var einfo in this.CreateOutlineUseStream(doc))
            {
                // 空循环：直接消费完流式输出
            }
        }


        /// <summary>
        /// 【流式】生成单个章节正文内容
        /// </summary>
        public virtual IEnumerable<string> CreateContentUseStream(Document doc, OutlineItem outlineItem)
        {
            // Unlike the outline and whole-document methods, this does not reset isCancel.
            this.AddContentPrompt();

            ChatRequest request = new ChatRequest();
            request.Message.Content = this.GetUserTemplate_Content(doc, outlineItem);
            // Output tokens are capped at four per requested character; for example,
            // ContentMaxChars 300 gives MaxTokens 1200.
            request.Parameters.MaxTokens = outlineItem.ContentMaxChars * 4;

            // 初始化段落
            var paragraphStart = "";
            // Existing section text is discarded before new text is appended.
            outlineItem.Content = paragraphStart;
            if (paragraphStart != "")
            {
                yield return paragraphStart;
            }

            // Records whether the last handled chunk ended in a break, so a break opening the next
            // chunk is not doubled.
            var lastEndNewLine = false;

            // 首行标题处理状态
            var firstLineContent = new StringBuilder();
            var firstLineTitleHandled = false;
            var baseUsageTokens = doc.UsageTokens;

            // AI 流式请求
            foreach (var item in this.chatClient.GetReplyUseStream(request))
            {
                // Ends the loop; text already appended to outlineItem.Content is kept.
                if (item.MessageState == MessageState.Cancel)
                {
                    break;
                }

                if (item.Success)
                {
                    doc.UsageTokens = baseUsageTokens + item.UsageTokens;
                    string content = item.Message.Content;

                    // 清理开头结尾换行
                    if (item.MessageState == MessageState.FirstReply)
                    {
                        // Leading whitespace is trimmed only from the first chunk and trailing
                        // whitespace only from the completed one, so spacing between middle chunks
                        // survives.
                        content = content.TrimStart();
                    }
                    if (item.MessageState == MessageState.Completed)
                    {
                        content = content.TrimEnd();
                    }

                    // 合并多余换行
                    var twoNewline = doc.NewLine + doc.NewLine;
                    // Repeats until no double break remains, so three breaks in one chunk become
                    // one; breaks split across chunks are handled through lastEndNewLine.
                    while (content.Contains(twoNewline))
                    {
                        content = content.Replace(twoNewline, doc.NewLine);
                    }

                    // 段落连接
                    if (lastEndNewLine)
                    {
                        if (content.StartsWith(doc.NewLine))
                        {
                            content = content.Substring(doc.NewLine.Length);
                        }
                        content = paragraphStart + content;
                    }

                    // A chunk opening with a break keeps a single break followed by
                    // paragraphStart, which adds nothing while paragraphStart is empty.
                    if (content.StartsWith(doc.NewLine))
                    {
                        content = doc.NewLine + paragraphStart + content.Substring(doc.NewLine.Length);
                    }

                    lastEndNewLine = content.EndsWith(doc.NewLine);

                    // 处理首行标题是否重复
                    if (!firstLineTitleHandled && item.MessageState != MessageState.Completed)
                    {
                        firstLineContent.Append(content);
                        if (firstLineContent.Length < outlineItem.Title.Length)
                        {
                            // While buffering, nothing is yielded or appended, so the first output
                            // appears only once the title length is reached.
                            continue;
                        }

                        firstLineTitleHandled = true;
                        firstLineContent.Replace(outlineItem.Title, "");
                        content = firstLineContent.ToString().TrimStart(':').TrimStart('：');
                        firstLineContent.Clear();
                    }

                    // If the completed response arrives while text is still buffered, the buffer
                    // is prepended unchanged, without removing the title.
                    if (firstLineContent.Length > 0 && !firstLineTitleHandled)
                    {
                        content = $"{firstLineContent}{content}";
                    }

                    // 追加内容
                    outlineItem.Content += content;
                    yield return content;
                }
                else
                {
                    throw new DocumentCreateException(item.ErrorMessage);
                }
            }
        }

        /// <summary>
        /// 生成正文（阻塞式）
        /// </summary>
        public virtual string CreateContent(Document doc, OutlineItem outlineItem)
        {
            foreach (var einfo in this.CreateContentUseStream(doc, outlineItem))
            {
                // 空循环：消费流
            }
            return outlineItem.Content;
        }


        /// <summary>
        /// 【流式】生成【完整文档】
        /// 依次生成每个章节
        /// </summary>
        public virtual IEnumerable<string> CreateDocumentUseStream(Document doc)
        {
            this.isCancel = false;
            doc.ClearAllContent();
            // Sets the example pair before the title is yielded; CreateContentUseStream resets and
            // refills it again for every section.
            this.AddContentPrompt();

            // 输出文档标题
            yield return doc.GetFormatTitle();
            yield return doc.NewLine;

            // 自动设置哪些章节需要生成
            doc.AutoSetEnabledCreateContent();
            List<OutlineItem> outlineItems = doc.OutlineItems.ToList();

            // 遍历每个章节生成内容
            foreach (var item in outlineItems)
            {
                // Checked only between sections; a Cancel call during a section also cancels the
                // chat client, and this check then stops before the next section.
                if (this.isCancel)
                {
                    break;
                }

                // Set for every section reached, including those whose body is not generated.
                item.ContentCreatedByAI = true;

                // 输出章节标题
                yield return doc.GetFormatSubTitle(item);
                yield return doc.NewLine;

                // 生成章节正文
                if (item.EnabledCreateContent)
                {
                    foreach (var content in this.CreateContentUseStream(doc, item))
                    {
                        yield return content;
                    }

                    // Each generated body is followed by a break so the next section title starts
                    // on its own line.
                    yield return doc.NewLine;
                }
            }
        }

        /// <summary>
        /// 生成完整文档（阻塞式）
        /// </summary>
        public virtual void CreateDocument(Document doc)
        {
            foreach (var einfo in this.CreateDocumentUseStream(doc))
            {
                // 空循环：消费流
            }
        }


        /// <summary>
        /// 取消生成
        /// </summary>
        public void Cancel()
        {
            // The flag stops CreateDocumentUseStream between sections; the call is forwarded to
            // the wrapped client for the request in progress.
            this.isCancel = true;
            this.chatClient.Cancel();
        }

        /// <summary>
        /// 切换 AI 模型
        /// </summary>
        public void ChangeAI(ChatClientConfig config)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            // The first call, from the constructor, creates the wrapper; later calls keep the same
            // wrapper and let it switch providers.
            if (chatClient == null)
            {
                chatClient = AIHelperFactory.Instance.CreateChatClientWrapper(config);
            }
            else
            {
                chatClient.ChangeAI(config);
            }
        }
    }
}
