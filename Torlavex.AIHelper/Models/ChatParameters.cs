/*
 * Per-request settings kept as parameter dictionary entries; its MaxTokens takes precedence over
 * the config's when the chat client picks the token limit.
 */
namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天参数类。
    /// </summary>
    public class ChatParameters : ParametersBase
    {
        /// <summary>
        /// 获取或设置本次GPT生成Token的最大长度。
        /// </summary>
        public int? MaxTokens
        {
            get => this.GetOrDefault<int?>("MaxTokens", null);
            set => Set("MaxTokens", value);
        }
    }
}
