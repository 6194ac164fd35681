/*
 * Holds the configuration for QwenChatClient, with each setting stored and read through the base
 * Set and GetOrDefault under its property name, so renaming a property changes its storage key.
 * Temperature and TopP stay null unless set, and QwenChatClient then leaves them out of the
 * request. CreateChatClient returns a new client initialised from this instance.
 */
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper.Impls.Qwen
{
    /// <summary>
    /// 通义千问大模型聊天对话-基于Http的Sse（兼容OpenAI）
    /// 通义大模型平台地址：https://bailian.console.aliyun.com/
    /// </summary>
    public class QwenChatClientConfig : ChatClientConfig
    {
        /// <summary>
        /// 模型API-KEY
        /// </summary>
        public string ApiKey { get => this.GetOrDefault<string>(nameof(ApiKey), default); set => Set(nameof(ApiKey), value); }


        /// <summary>
        /// 通义模型Api网关地址示例：https://dashscope.aliyuncs.com/compatible-mode/v1/chat/completions
        /// </summary>
        public override string Url { get => this.GetOrDefault<string>(nameof(Url), "https://api.openai.com/v1/chat/completions"); set => Set(nameof(Url), value); }

        /// <summary>
        /// 较高的值将使输出更加随机，而较低的值将使输出更加集中和确定
        /// <para>范围: [0, 1.0]</para>
        /// </summary>
        public float? Temperature { get => this.GetOrDefault<float?>(nameof(Temperature), default); set => Set(nameof(Temperature), value); }

        /// <summary>
        /// 影响输出文本的多样性，取值越大，生成文本的多样性越强，范围:（0, 1.0）
        /// </summary>
        public float? TopP { get => this.GetOrDefault<float?>(nameof(TopP), default); set => Set(nameof(TopP), value); }

        public override IChatClient CreateChatClient()
        {
            var res = new QwenChatClient();
            res.Init(this);
            return res;
        }
    }
}
