using System;

namespace DeepSeekDeploy.Event
{
    /// <summary>
    /// Static hooks between the views and the windows that answer them. The answering side
    /// subscribes; the asking side invokes.
    /// </summary>
    public static class Events
    {
        /// <summary>显示/隐藏知识库 (true shows the knowledge-base view)</summary>
        public static Action<bool> IsShowRagAction;

        /// <summary>小窗模式切换 (true is compact mode)</summary>
        public static Action<bool> IsSmallModeAction;

        /// <summary>新建对话: a conversation name (string) or an agent (AgentItem)</summary>
        public static Action<object> NewAgentDialogueAction;

        /// <summary>打开智能体列表</summary>
        public static Action OpenAgentAction;

        /// <summary>知识库列表已变化, reload it</summary>
        public static Action<bool> RefreshRagAction;

        /// <summary>打开其他模型的部署窗口 (true selects the RAG models)</summary>
        public static Action<bool> OpenOtherModelDialogAction;

        /// <summary>打开会员窗口 from the named source; true when the caller may go on</summary>
        public static Func<string, bool> OpenVipAction;

        /// <summary>打开知识库会员窗口; true when the caller may go on</summary>
        public static Func<string, bool> OpenRagVipAction;

        /// <summary>打开智能体会员窗口; true when the caller may go on</summary>
        public static Func<string, bool> OpenAgentVipAction;

        /// <summary>退出挽留窗口; true when the user chose to stay</summary>
        public static Func<bool> OpenExitVipAction;
    }
}
