using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper
{
    /// <summary>
    /// AI聊天客户端包装
    /// </summary>
    public interface IChatClientWrapper : IChatClient
    {
        /// <summary>
        /// 切换
        /// </summary>
        void ChangeAI(ChatClientConfig config);
    }
}
