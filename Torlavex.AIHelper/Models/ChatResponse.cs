/*
 * Result of a reply or of one streamed chunk: success flag, error text, the message, its state and
 * the token count, set only from inside the library.
 */
namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天回复结果对象。
    /// </summary>
    public class ChatResponse
    {
        public bool Success { get; internal set; }

        public string ErrorMessage { get; internal set; }
        
        public ChatMessage Message { get; } = new ChatMessage();
        
        public MessageState MessageState { get; internal set; }
        
        public int UsageTokens { get; internal set; }
    }
}
