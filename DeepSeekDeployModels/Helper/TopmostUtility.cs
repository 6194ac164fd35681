using System.Windows;

namespace DeepSeekDeployModels.Helper
{
    public static class TopmostUtility
    {
        /// <summary>
        /// 显示主界面并置于最前 (shown, restored and activated)
        /// </summary>
        public static void TopmostWindows()
        {
            Window window = Application.Current?.MainWindow;
            if (window == null)
                return;
            window.Show();
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Activate();
            // Toggling Topmost brings it in front of other programs' windows without pinning it.
            window.Topmost = true;
            window.Topmost = false;
        }
    }
}
