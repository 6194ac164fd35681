namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 消息状态
    /// </summary>
    public enum MessageState
    {
        /// <summary>
        /// 第一次消息
        /// </summary>
        FirstReply = 0,
        /// <summary>
        /// 回复中
        /// </summary>
        Replying = 1,
        /// <summary>
        /// 已完成
        /// </summary>
        Completed = 2,
        /// <summary>
        /// 取消
        /// </summary>
        Cancel = 3
    }
}
