namespace Common.Ai.Models
{
    /// <summary>
    /// 智能体：图标、名称、提示词（Content）、描述和分类
    /// </summary>
    public class AgentItem
    {
        public string Icon { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Content holds the agent's prompt text; Description is the short text shown to the user.
        /// </summary>
        public string Content { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
    }
}
