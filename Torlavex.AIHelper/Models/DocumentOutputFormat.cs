namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 文档输出格式
    /// </summary>
    public enum DocumentOutputFormat
    {
        /// <summary>
        /// 文本
        /// </summary>
        Text = 0,
        /// <summary>
        /// Markdown
        /// </summary>
        Markdown = 1
    }
}
