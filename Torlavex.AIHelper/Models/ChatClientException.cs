using System;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天客户端请求异常类。
    /// </summary>
    public class ChatClientException:Exception
    {
        /// <summary>
        /// 创建一个新的聊天客户端请求异常类的实例。
        /// </summary>
        public ChatClientException()
        {
        }

        /// <summary>
        /// 使用指定错误信息创建一个新的聊天客户端请求异常类的实例。
        /// </summary>
        /// <param name="message">描述错误的消息。</param>
        public ChatClientException(string message) : base(message)
        {
        }
    }
}
