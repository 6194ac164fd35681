using System.Collections.Generic;
using System.Threading.Tasks;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper
{
    /// <summary>
    /// 聊天客户端接口
    /// </summary>
    public interface IChatClient
    {
        #region 属性
        /// <summary>
        /// AI请求配置
        /// </summary>
        ChatClientConfig Config { get; }
        /// <summary>
        /// 自定义消息上下文
        /// </summary>
        ChatMessageCollection CustomMessageContext { get; }
        /// <summary>
        /// 历史消息上下文
        /// </summary>
        ChatMessageCollection HistoryMessageContext { get; }
        /// <summary>
        /// 请求消息上下文
        /// </summary>
        ChatMessageCollection RequestMessageContext { get; }
        /// <summary>
        /// 消息上下文总字符数（仅计算历史消息上下文、用户的提问、AI回复的内容）
        /// </summary>
        int MessageContextCharsMaxCount { get; set; }
        /// <summary>
        /// 启用历史记录
        /// </summary>
        bool EnabledHistoryMessageContext { get; set; }
        /// <summary>
        /// 换行符
        /// </summary>
        string NewLine { get; }
        #endregion
        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="config"></param>
        void Init(ChatClientConfig config);
        /// <summary>
        /// 发起提问
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        ChatResponse GetReply(string content);
        /// <summary>
        /// 异步发起提问
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        Task<ChatResponse> GetReplyAsync(string content);
        /// <summary>
        /// 发起提问
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        ChatResponse GetReply(ChatMessage message);
        /// <summary>
        /// 异步发起提问
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        Task<ChatResponse> GetReplyAsync(ChatMessage message);
        /// <summary>
        /// 发起提问
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        ChatResponse GetReply(ChatRequest request);
        /// <summary>
        /// 异步发起提问
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        Task<ChatResponse> GetReplyAsync(ChatRequest request);
        /// <summary>
        /// 发起提问（响应使用流支持）
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        IEnumerable<ChatResponse> GetReplyUseStream(string content);
        /// <summary>
        /// 发起提问（响应使用流支持）
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        IEnumerable<ChatResponse> GetReplyUseStream(ChatMessage message);
        /// <summary>
        /// 发起提问（响应使用流支持）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        IEnumerable<ChatResponse> GetReplyUseStream(ChatRequest request);
        /// <summary>
        /// 取消
        /// </summary>
        void Cancel();
        /// <summary>
        /// 获取所有已格式化的消息
        /// </summary>
        /// <returns></returns>
        string[] GetAllFormatMessages();
        /// <summary>
        /// 新对话
        /// </summary>
        void NewChat();
    }

}
