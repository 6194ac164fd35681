using System;

namespace Modules.Config
{
    /// <summary>
    /// 本机硬件信息与全局状态：首页（或聊天窗口）加载时探测一次硬件并写入这里，模型列表据此推荐。
    /// </summary>
    public static class Config
    {
        /// <summary>CPU 物理核数</summary>
        public static int CPUCore { get; set; }

        /// <summary>内存（GB）</summary>
        public static double TotalMemory { get; set; }

        /// <summary>显存（GB）</summary>
        public static double GPUMemory { get; set; }

        /// <summary>显卡名称</summary>
        public static string GPUName { get; set; } = string.Empty;

        /// <summary>硬件信息已读取（或模型列表已订阅其变化）</summary>
        public static bool IsModelViewModelLoaded { get; set; }

        /// <summary>用户在卸载挽留页放弃卸载</summary>
        public static bool GiveupUninstall { get; set; }

        /// <summary>硬件信息已更新</summary>
        public static event Action ComputerInfoChanged;

        public static void InvokeComputerInfoChanged()
        {
            ComputerInfoChanged?.Invoke();
        }
    }
}
