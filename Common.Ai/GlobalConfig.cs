using Common.Ai.Models;
using System;
using System.Collections.Generic;

namespace Common.Ai
{
    /// <summary>
    /// 全局对话配置：当前提示词、当前智能体、小窗模式和智能体列表
    /// </summary>
    public static class GlobalConfig
    {
        /// <summary>
        /// 默认提示词
        /// </summary>
        public const string DefaultPromptWord = "你是一个乐于助人的AI助手，请用简洁、准确的中文回答用户的问题。";

        /// <summary>
        /// 当前对话使用的提示词
        /// </summary>
        public static string PromptWord { get; set; } = DefaultPromptWord;

        /// <summary>
        /// 提示词变更（提示词、智能体名称、智能体描述）；默认处理记下当前智能体，null 表示没有智能体
        /// </summary>
        public static Action<string, string, string> PromptWordChanged = (promptWord, agentName, agentDescription) =>
        {
            // The default handler ignores promptWord and only records the agent. Replacing the
            // delegate drops this, and AgentName and AgentDescription then keep their last values.
            AgentName = agentName;
            AgentDescription = agentDescription;
        };

        /// <summary>
        /// Current agent name, or null when no agent is active, as set by the default
        /// PromptWordChanged handler.
        /// </summary>
        public static string AgentName { get; set; }

        /// <summary>
        /// Set together with AgentName and null in the same cases.
        /// </summary>
        public static string AgentDescription { get; set; }

        /// <summary>
        /// 是否小窗模式
        /// </summary>
        public static bool IsSmallMode { get; set; }

        /// <summary>
        /// 智能体分类，“全部”不筛选，“我创建的”是自定义智能体
        /// </summary>
        public static List<string> AgentTypes { get; } = new List<string> { "全部", "写作", "编程", "翻译", "我创建的" };

        /// <summary>
        /// 智能体列表（内置），本地 Agent/AgentList.json 存在时由其替换
        /// </summary>
        public static List<AgentItem> Agents { get; } = new List<AgentItem>
        {
            new AgentItem { Name = "写作助手", Type = "写作", Description = "帮你写文章、润色文字", Content = "你是一名写作助手，请根据用户的要求撰写或润色文字，语言通顺、条理清晰。" },
            new AgentItem { Name = "编程助手", Type = "编程", Description = "解答编程问题、编写代码", Content = "你是一名资深程序员，请给出正确、简洁的代码和必要的说明。" },
            new AgentItem { Name = "翻译助手", Type = "翻译", Description = "中英文互译", Content = "你是一名翻译，用户输入中文时译成英文，输入其他语言时译成中文，只输出译文。" },
        };
    }
}
