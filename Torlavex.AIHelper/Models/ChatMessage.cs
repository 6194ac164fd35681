/*
 * A single chat message with an ID, a role, reply text and reasoning text. Both texts read as
 * empty strings rather than null, and Clone keeps the ID so that a copy is still matched as the
 * same message.
 */
using System;
using System.Diagnostics;

namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天消息类。
    /// </summary>
    [DebuggerDisplay("{" + nameof(Content) + "}")]
    public class ChatMessage
    {
        /// <summary>
        /// Backing fields may hold null; the getters turn it into an empty string.
        /// </summary>
        private string _content;
        private string _reasoningContent;

        /// <summary>
        /// 获取或设置消息的ID。
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// 获取或设置角色。
        /// </summary>
        public ChatRole Role { get; set; }

        /// <summary>
        /// 获取或设置消息的内容。
        /// </summary>
        public string Content
        {
            // Never null, so callers can read Length and append without a null check.
            get => _content??string.Empty;
            set => _content = value;
        }

        /// <summary>
        /// 获取或设置思考过程的消息内容。
        /// </summary>
        public string ReasoningContent
        {
            get => _reasoningContent ?? string.Empty;
            set => _reasoningContent = value;
        }

        /// <summary>
        /// 克隆消息
        /// </summary>
        /// <returns>返回新克隆的消息。</returns>
        public ChatMessage Clone()
        {
            // Copies all four values, ID included, into a new object, so later edits to the clone
            // do not touch the source.
            return new ChatMessage()
            {
                ID = ID,
                Role = Role,
                Content = Content,
                ReasoningContent = ReasoningContent
            };
        }
    }
}
