using Torlavex.AIHelper;
using Torlavex.AIHelper.Impls.ChatGpt;
using DeepSeekDeploy.Controls.Additive;
using DeepSeekDeploy.Controls.Models.OnlineChat;
using System.Text.Json;
using System.Threading.Tasks;

namespace DeepSeekDeploy.Controls
{
    /// <summary>
    /// 在线对话相关工具
    /// </summary>
    public class OnlineChatTool
    {
        #region 在线对话可临时保存

        /// <summary>
        /// 可以临时保存一次
        /// </summary>
        private static ChatGptChatClientConfig s_ChatGptChatConfig_free;

        /// <summary>
        /// 在线对话的配置
        /// </summary>
        /// <returns></returns>
        public static async Task LoadChatConfigFromOss()
        {
            // The config is fetched at most once per process; later calls return at once and keep
            // using the first result.
            if(null  != s_ChatGptChatConfig_free)
            {
                return;
            }
            string json = await OssHelper.ReadJsonFromOss("pc-config/DeepSeekDeploy/OnlineModelConfig.json");

            OnlineChatClientConfig config = JsonSerializer.Deserialize<OnlineChatClientConfig>(json);

            // Only model, key and URL are carried over into the client config.
            // The cache is assigned last, so a failed read or parse leaves it null and the next
            // call retries.
            s_ChatGptChatConfig_free = new ChatGptChatClientConfig()
            {
                Model = config.Model,
                ApiKey = config.ApiKey,
                Url = config.Url,
            };
        }

        /// <summary>
        /// 获取在线AI对话助手
        /// </summary>
        /// <returns></returns>
        public static async Task<IChatClientWrapper> GetOnlineChat()
        {
            //1.网络拉取配置
            await OnlineChatTool.LoadChatConfigFromOss();
            //2.创建AI助手对象
            var chat = AIHelperFactory.Instance.CreateChatClientWrapper(s_ChatGptChatConfig_free);
            // The system prompt goes into the custom context so every request starts with it.
            chat.CustomMessageContext.Add(Torlavex.AIHelper.Models.ChatRole.System, Common.Ai.GlobalConfig.PromptWord);
            chat.EnabledHistoryMessageContext = true;
            // History is kept but capped at 2048 characters, so older turns drop out of the
            // context.
            chat.MessageContextCharsMaxCount = 2048;

            return chat;
        }
        #endregion

    }
}
