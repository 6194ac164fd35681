namespace DeepSeekDeploy.Controls.Models.OnlineChat
{
    /// <summary>
    /// 在线体验聊天配置
    /// </summary>
    public class OnlineChatClientConfig
    {
        /// <summary>
        /// 模型名称
        /// </summary>
        public string Model { get; set; }
        /// <summary>
        /// apikey
        /// </summary>
        public string ApiKey { get; set; }
        /// <summary>
        /// ApiUrl
        /// </summary>
        public string Url { get; set; }
    }
}
