using System;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 接收到的聊天回复事件参数。
    /// </summary>
    public class ChatResponseReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// 创建一个新的聊天回复事件参数类的实例。
        /// </summary>
        /// <param name="response">聊天回复结果。</param>
        public ChatResponseReceivedEventArgs(ChatResponse response)
        {
            // The response is stored as passed; null is not checked.
            Response = response;
        }

        /// <summary>
        /// 获取聊天回复结果。
        /// </summary>
        public ChatResponse Response { get; }
    }
}
