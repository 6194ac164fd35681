using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace DeepSeekDeploy.Resources.Controls
{
    /// <summary>
    /// 文件拖放参数: the dropped paths and the drop point in the window's client area
    /// (device-independent units).
    /// </summary>
    public class UACDropEventArgs : EventArgs
    {
        public UACDropEventArgs(string[] files, Point point)
        {
            Files = files;
            Point = point;
        }

        public string[] Files { get; }

        public Point Point { get; }
    }

    /// <summary>
    /// Takes files dropped from Explorer onto a window through WM_DROPFILES, let through the
    /// message filter so drops still arrive when the program runs elevated (UAC), where OLE drag
    /// and drop from Explorer is refused. One dropper per window: the last one registered on a
    /// window gets its drops.
    /// </summary>
    public class UACFileDroper
    {
        private const uint WM_DROPFILES = 0x0233, WM_COPYDATA = 0x004A, WM_COPYGLOBALDATA = 0x0049, MSGFLT_ALLOW = 1;
        private static readonly Dictionary<IntPtr, UACFileDroper> s_droppers = new Dictionary<IntPtr, UACFileDroper>();
        private static readonly HwndSourceHook s_hook = WndProc;

        public event EventHandler<UACDropEventArgs> Drop;

        public void Register(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).EnsureHandle();
            if (!s_droppers.ContainsKey(hwnd))
            {
                foreach (uint msg in new[] { WM_DROPFILES, WM_COPYDATA, WM_COPYGLOBALDATA })
                    ChangeWindowMessageFilterEx(hwnd, msg, MSGFLT_ALLOW, IntPtr.Zero);
                DragAcceptFiles(hwnd, true);
                HwndSource source = HwndSource.FromHwnd(hwnd);
                source.AddHook(s_hook);
                source.Disposed += (s, e) => s_droppers.Remove(hwnd);
            }
            s_droppers[hwnd] = this;
        }

        public void Unregister(Window window)
        {
            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            if (!s_droppers.TryGetValue(hwnd, out var droper) || droper != this)
                return;
            s_droppers.Remove(hwnd);
            DragAcceptFiles(hwnd, false);
            HwndSource.FromHwnd(hwnd)?.RemoveHook(s_hook);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg != WM_DROPFILES || !s_droppers.TryGetValue(hwnd, out var droper))
                return IntPtr.Zero;
            var files = new string[DragQueryFile(wParam, uint.MaxValue, null, 0)];
            for (uint i = 0; i < files.Length; i++)
            {
                var name = new StringBuilder((int)DragQueryFile(wParam, i, null, 0) + 1);
                DragQueryFile(wParam, i, name, (uint)name.Capacity);
                files[i] = name.ToString();
            }
            DragQueryPoint(wParam, out POINT pt);
            DragFinish(wParam);
            handled = true;
            // Client pixels to device-independent units, the units of WPF's PointToScreen.
            Point point = HwndSource.FromHwnd(hwnd).CompositionTarget.TransformFromDevice.Transform(new Point(pt.X, pt.Y));
            droper.Drop?.Invoke(droper, new UACDropEventArgs(files, point));
            return IntPtr.Zero;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X, Y; }

        [DllImport("user32.dll")]
        private static extern bool ChangeWindowMessageFilterEx(IntPtr hwnd, uint message, uint action, IntPtr changeFilterStruct);

        [DllImport("shell32.dll")]
        private static extern void DragAcceptFiles(IntPtr hwnd, bool accept);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern uint DragQueryFile(IntPtr hDrop, uint iFile, StringBuilder lpszFile, uint cch);

        [DllImport("shell32.dll")]
        private static extern bool DragQueryPoint(IntPtr hDrop, out POINT lppt);

        [DllImport("shell32.dll")]
        private static extern void DragFinish(IntPtr hDrop);
    }
}
