using System.Windows.Media;
using DeepSeekDeploy.Controls.Enums;

namespace DeepSeekDeploy.Controls.Toast
{
    /// <summary>
    /// 提示框选项
    /// </summary>
    public class ToastOptions
    {
        /// <summary>
        /// Used only when the icon argument passed to Show is None.
        /// </summary>
        public ToastIcons Icon { get; set; } = ToastIcons.None;
        public Brush Background { get; set; } = new SolidColorBrush(Color.FromRgb(0x18, 0x18, 0x1A));
        public Brush Foreground { get; set; } = Brushes.White;
        public ToastLocation Location { get; set; } = ToastLocation.OwnerCenter;
        /// <summary>
        /// 显示时长（毫秒）
        /// </summary>
        public int Time { get; set; } = 2000;
        public double IconSize { get; set; } = 24;
        /// <summary>
        /// Icon and font sizes are in WPF device-independent units.
        /// </summary>
        public double FontSize { get; set; } = 14;
    }
}
