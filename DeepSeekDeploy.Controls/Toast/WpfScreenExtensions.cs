using System.Windows;

namespace DeepSeekDeploy.Controls.Toast
{
    /// <summary>
    /// WPF Screen扩展类
    /// </summary>
    public static class WpfScreenExtensions
    {
        /// <summary>
        /// 获取当前Window所在屏幕的工作区大小（减去任务栏后剩余的区域大小）
        /// </summary>
        /// <param name="window">Window</param>
        /// <returns>屏幕尺寸</returns>
        public static Rect GetCurrentScreenWorkArea(this Window window)
        {
            // Uses the screen the window is on, so on several monitors the area follows the window
            // rather than the primary screen.
            return ScreenWorkArea.GetScreenFrom(window).WorkingArea;
        }
    }
}
