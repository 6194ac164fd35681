using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace DeepSeekDeploy.Controls.Toast
{
    /// <summary>
    /// 窗口所在屏幕的工作区（去掉任务栏），单位为 WPF 设备无关像素。
    /// </summary>
    public class ScreenWorkArea
    {
        public Rect WorkingArea { get; private set; }

        /// <summary>
        /// 取窗口所在的显示器；窗口还没有句柄时用主屏工作区。
        /// </summary>
        public static ScreenWorkArea GetScreenFrom(Window window)
        {
            var area = SystemParameters.WorkArea;
            // The handle stays zero until the window's source is created, so a window not yet
            // shown falls back to the primary work area.
            var hwnd = window == null ? IntPtr.Zero : new WindowInteropHelper(window).Handle;
            if (hwnd != IntPtr.Zero)
            {
                // cbSize must hold the struct size before the call, because Win32 uses it to tell
                // which structure it was given.
                var info = new MONITORINFO { cbSize = Marshal.SizeOf(typeof(MONITORINFO)) };
                if (GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref info))
                {
                    // Monitor coordinates are device pixels; the window's DPI transform turns them into WPF units.
                    var toDip = PresentationSource.FromVisual(window)?.CompositionTarget?.TransformFromDevice ?? System.Windows.Media.Matrix.Identity;
                    area = new Rect(toDip.Transform(new Point(info.rcWork.Left, info.rcWork.Top)),
                                    toDip.Transform(new Point(info.rcWork.Right, info.rcWork.Bottom)));
                }
            }
            return new ScreenWorkArea { WorkingArea = area };
        }

        /// <summary>
        /// With the nearest-monitor flag, a window lying off every screen still gets a monitor and
        /// never a null handle.
        /// </summary>
        private const uint MONITOR_DEFAULTTONEAREST = 2;

        /// <summary>
        /// Sequential layout keeps the fields in Win32 order so marshalling matches the native
        /// structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT { public int Left, Top, Right, Bottom; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO { public int cbSize; public RECT rcMonitor; public RECT rcWork; public uint dwFlags; }

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint dwFlags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr hMonitor, ref MONITORINFO lpmi);
    }
}
