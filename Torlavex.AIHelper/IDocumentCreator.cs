using System.Collections.Generic;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper
{
    /// <summary>
    /// 文档创建组件接口
    /// </summary>
    public interface IDocumentCreator
    {
        /// <summary>
        /// 最大历史记录条数
        /// </summary>
        int MaxHistoryMessages { get; set; }
        /// <summary>
        /// 清除历史记录消息上下文
        /// </summary>
        void ClearHistoryContext();
        /// <summary>
        /// 生成大纲（流式）
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        IEnumerable<string> CreateOutlineUseStream(Document doc);
        /// <summary>
        /// 生成大纲（一次性）
        /// </summary>
        /// <param name="doc"></param>
        void CreateOutline(Document doc);

        /// <summary>
        /// 生成大纲明细（流式）
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="outlineItem"></param>
        /// <returns></returns>
        IEnumerable<string> CreateContentUseStream(Document doc, OutlineItem outlineItem);
        /// <summary>
        /// 生成大纲明细
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="outlineItem"></param>
        /// <returns></returns>
        string CreateContent(Document doc, OutlineItem outlineItem);
        /// <summary>
        /// 生成文档（流式）
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        IEnumerable<string> CreateDocumentUseStream(Document doc);

        /// <summary>
        /// 生成文档（一次性）
        /// </summary>
        /// <param name="doc"></param>
        void CreateDocument(Document doc);
        /// <summary>
        /// 取消
        /// </summary>
        void Cancel();
        /// <summary>
        /// 切换AI
        /// </summary>
        /// <param name="config"></param>
        void ChangeAI(ChatClientConfig config);
    }
}
