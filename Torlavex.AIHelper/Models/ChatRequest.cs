namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天请求对象。
    /// </summary>
    public class ChatRequest
    {
        /// <summary>
        /// 获取聊天消息对象。
        /// </summary>
        public ChatMessage Message { get; } = new ChatMessage();

        /// <summary>
        /// 获取聊天参数对象。
        /// </summary>
        public ChatParameters Parameters { get; } = new ChatParameters();
    }
}
