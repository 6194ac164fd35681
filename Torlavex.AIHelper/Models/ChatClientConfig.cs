/*
 * Chat client settings kept as entries of the case-insensitive parameter dictionary, so a config
 * copied between config types keeps every key, known or not. CreateChatClient relies on the
 * concrete type recorded in that dictionary to reach a subclass that builds the actual client.
 */
namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 聊天客户端配置类。
    /// </summary>
    public class ChatClientConfig:ParametersBase
    {
        /// <summary>
        /// 获取或设置请求的URL。
        /// </summary>
        public virtual string Url
        {
            // A missing key or a value that cannot be converted to string gives null.
            get => this.GetOrDefault<string>("Url", null);
            set => Set("Url", value);
        }

        /// <summary>
        /// 获取或设置模型名称。
        /// </summary>
        public virtual string Model
        {
            get => this.GetOrDefault<string>("Model", null);
            set => Set("Model", value);
        }

        /// <summary>
        /// 获取或设置本次GPT生成Token的最大长度。
        /// </summary>
        public virtual int? MaxTokens
        {
            // Null is stored as a null entry, and reading a null entry gives the default null.
            get => this.GetOrDefault<int?>("MaxTokens", null);
            set => Set("MaxTokens", value);
        }

        /// <summary>
        /// 复制出对应的实际类型的聊天客户端配置对象。
        /// </summary>
        /// <returns>返回聊天客户端配置的实际类型对象。</returns>
        public virtual ChatClientConfig CopyAsRealConfigType()
        {
            // Re-creates the recorded concrete config type and copies all entries into it.
            return (ChatClientConfig)this.CopyAsRealType();
        }

        /// <summary>
        /// 创建聊天客户端对象。
        /// </summary>
        /// <returns>返回聊天客户端对象。</returns>
        public virtual IChatClient CreateChatClient()
        {
            // For a base-typed copy of a subclass config, this re-creates that subclass and calls
            // its override; if the recorded type is the class running this code, calling again
            // would loop, so it throws NotSupportedException instead.
            var c = CopyAsRealConfigType();
            if (c.GetType() == this.GetType())
            {
                throw new System.NotSupportedException();
            }
            return c.CreateChatClient();
        }
    }
}
