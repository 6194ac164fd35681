/*
 * Extension methods on IChatClient: one builds a wrapper from a client's config, the other writes
 * its formatted messages to a text file.
 */
using System;
using System.Linq;
using System.IO;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls
{
    /// <summary>
    /// 聊天客户端的扩展类。
    /// </summary>
    public static class ChatClientEx
    {
        /// <summary>
        /// 将现有的聊天客户端对象转换为兼容的包装对象。
        /// </summary>
        /// <param name="chatClient">要转换的聊天客户端对象。</param>
        /// <returns>返回聊天客户端包装器对象。</returns>
        /// <exception cref="ArgumentNullException">chatClient对象为null。</exception>
        public static IChatClientWrapper ConvertToWrapper(this IChatClient chatClient)
        {
            // Null is rejected before the factory is reached.
            if (chatClient == null)
            {
                throw new ArgumentNullException("chatClient");
            }

            // Only the config is passed on, so the new wrapper does not take over this client's
            // history or custom messages.
            return AIHelperFactory.Instance.CreateChatClientWrapper(chatClient.Config);
        }

        /// <summary>
        /// 将消息导出为txt文件。
        /// </summary>
        /// <param name="chatClient">要导出消息的聊天客户端。</param>
        /// <param name="fileName">要导出成的文件名称。</param>
        /// <exception cref="ArgumentNullException">chatClient对象为null。</exception>
        /// <exception cref="MessageNotFoundException">要导出的消息未找到。</exception>
        public static void ExportMessagesToTxt(this IChatClient chatClient, string fileName)
        {
            if (chatClient == null)
            {
                throw new ArgumentNullException("chatClient");
            }

            // Uses the client's own formatting, custom messages first then history.
            var msgs = chatClient.GetAllFormatMessages();
            // An empty list throws instead of writing an empty file.
            if (msgs.Count() == 0)
            {
                throw new MessageNotFoundException();
            }

            // Lines are joined with the platform newline; File.WriteAllText replaces an existing
            // file.
            File.WriteAllText(fileName, string.Join(Environment.NewLine, msgs));
        }
    }
}
