using System;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 文档创建异常类。
    /// </summary>
    public class DocumentCreateException : Exception
    {
        /// <summary>
        /// 创建一个新的文档创建异常类的实例。
        /// </summary>
        public DocumentCreateException()
        {
        }

        /// <summary>
        /// 使用指定错误信息创建一个新的文档创建异常类的实例。
        /// </summary>
        /// <param name="message">描述错误的消息。</param>
        public DocumentCreateException(string message) : base(message)
        {
        }
    }
}
