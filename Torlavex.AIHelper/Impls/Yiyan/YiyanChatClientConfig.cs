using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls.Yiyan
{
    /// <summary>
    /// 文心一言（百度文心大模型）AIP聊天客户端配置类
    /// 用于配置文心一言接口访问地址、授权信息、模型参数、系统提示词等全部配置
    /// 继承通用 ChatClientConfig，统一 AI 客户端架构
    /// 注意：文心一言需要同时提供【ApiKey + SecretKey】用于获取 OAuth AccessToken
    /// </summary>
    public class YiyanChatClientConfig : ChatClientConfig
    {
        /// <summary>
        /// 文心一言聊天接口 URL
        /// 默认值：文心一言官方聊天接口地址（可修改为自定义地址）
        /// </summary>
        public override string Url { get => this.GetOrDefault("Url", "https://aip.baidubce.com/rpc/2.0/ai_custom/v1/wenxinworkshop/chat"); set => Set("Url", value); }

        // 获取 accessToken地址
        public string TokenUrl { get => this.GetOrDefault("TokenUrl", "https://aip.baidubce.com/oauth/2.0/token"); set => Set("TokenUrl", value); }

        /// <summary>
        /// 文心一言 API 密钥（AK）
        /// 用于调用文心一言接口的身份验证密钥
        /// </summary>
        public string ApiKey { get => this.GetOrDefault("ApiKey", string.Empty); set => Set("ApiKey", value); }

        /// <summary>
        /// 文心一言 Secret 密钥（SK）
        /// 用于调用文心一言接口的身份验证密钥
        /// </summary>
        public string SecretKey { get => this.GetOrDefault("SecretKey", string.Empty); set => Set("SecretKey", value); }

        /// <summary>
        /// 生成随机性 (temperature)
        /// </summary>
        public float? Temperature { get => this.GetOrDefault<float?>("Temperature", null); set => Set("Temperature", value); }

        /// <summary>
        /// 生成多样性 (top_p)
        /// </summary>
        public float? TopP { get => this.GetOrDefault<float?>("TopP", null); set => Set("TopP", value); }

        /// <summary>
        /// 重复惩罚 (penalty_score)
        /// </summary>
        public float? PenaltyScore { get => this.GetOrDefault<float?>("PenaltyScore", null); set => Set("PenaltyScore", value); }

        /// <summary>
        /// 禁用搜索 (disable_search)
        /// </summary>
        public bool? DisableSearch { get => this.GetOrDefault<bool?>("DisableSearch", null); set => Set("DisableSearch", value); }

        /// <summary>
        /// 创建AI聊天客户端实例
        /// 实现“配置类”与“客户端类”分离，工厂模式创建对应实现
        /// </summary>
        /// <returns>文心一言AI聊天客户端实例</returns>
        public override IChatClient CreateChatClient()
        {
            // The client is initialised with this config, so it reads the URL, keys and model
            // settings from it. Settings left null are omitted from the request.
            IChatClient chatClient = new YiyanChatClient();
            // An unset UserID makes the client send its own per-instance GUID as user_id.
            chatClient.Init(this);
            return chatClient;
        }

        /// <summary>
        /// 用户唯一标识
        /// </summary>
        public string UserID { get => this.GetOrDefault<string>("UserID", null); set => Set("UserID", value); }
    }
}
