using System.Linq;
using System.Windows;

namespace DeepSeekDeploy.Resources.Helper
{
    public static class WindowHelper
    {
        /// <summary>
        /// 按 Name 查找已打开的窗口
        /// </summary>
        public static bool TryGetWindowByName(string name, out Window window)
        {
            // Returns false when there is no Application. The first open window with that Name
            // wins.
            window = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.Name == name);
            return window != null;
        }
    }
}
