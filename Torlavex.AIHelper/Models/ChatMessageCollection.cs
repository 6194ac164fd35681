/*
 * Ordered list of chat messages with a helper that creates and appends a message, and a copy that
 * fills this list with clones of another. Both the custom context and the history of a chat client
 * are stored in this type.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天消息集合类。
    /// </summary>
    public class ChatMessageCollection:Collection<ChatMessage>
    {
        /// <summary>
        /// 创建一个新的聊天消息集合类的实例。
        /// </summary>
        public ChatMessageCollection()
        {
        }

        /// <summary>
        /// 使用指定的消息创建一个新的聊天消息集合类的实例。
        /// </summary>
        /// <param name="messages">要初始化集合的消息集合。</param>
        public ChatMessageCollection(IList<ChatMessage> messages) : base(messages)
        {
        }

        /// <summary>
        /// 向集合添加一个新的聊天消息对象。
        /// </summary>
        /// <param name="role">消息的角色。</param>
        /// <param name="content">消息的内容。</param>
        /// <returns>返回新添加的聊天消息对象。</returns>
        public ChatMessage Add(ChatRole role, string content)
        {
            // The new message gets its own fresh ID.
            var msg = new ChatMessage()
            {
                Role = role,
                Content = content
            };
            // The added instance is returned so the caller can keep filling it, as the streaming
            // reply does with its placeholder.
            Add(msg);
            return msg;
        }

        /// <summary>
        /// 复制聊天消息的集合。
        /// </summary>
        /// <param name="collection">要复制的源集合。</param>
        public void CopyFrom(ChatMessageCollection collection)
        {
            // Existing messages are removed first, so the result matches the source exactly.
            Clear();
            foreach (var item in collection)
            {
                // Clones keep IDs but are separate objects, so later edits on either side do not
                // affect the other.
                Add(item.Clone());
            }
        }
    }
}
