namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 消息角色
    /// </summary>
    public enum ChatRole
    {
        /// <summary>
        /// 系统
        /// </summary>
        System = 0,
        /// <summary>
        /// AI助手
        /// </summary>
        Assistant = 1,
        /// <summary>
        /// 用户
        /// </summary>
        User = 2
    }
}
