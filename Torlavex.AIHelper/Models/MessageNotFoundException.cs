using System;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 消息未找到异常类。
    /// </summary>
    public class MessageNotFoundException:Exception
    {
        /// <summary>
        /// 创建一个新的消息未找到异常类的实例。
        /// </summary>
        public MessageNotFoundException()
        {
        }

        /// <summary>
        /// 使用指定错误信息创建一个新的消息未找到异常类的实例。
        /// </summary>
        /// <param name="message">描述错误的消息。</param>
        public MessageNotFoundException(string message) : base(message)
        {
        }
    }
}
