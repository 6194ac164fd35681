using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Automation;

namespace Modules.Tools
{
    /// <summary>
    /// 全局划词: watches the mouse in every program; when a drag or a double click ends in another
    /// program's window, the selection of its focused element is read through UI Automation and
    /// given to TextSelected (on a pool thread). Start on the UI thread, which pumps messages.
    /// </summary>
    public class GlobalSelectionService : IDisposable
    {
        private const int WH_MOUSE_LL = 14, WM_LBUTTONDOWN = 0x0201, WM_LBUTTONUP = 0x0202;
        private readonly LowLevelMouseProc _proc;
        private IntPtr _hook;
        private POINT _down;
        private uint _lastUp;

        public event Action<string> TextSelected;

        public GlobalSelectionService()
        {
            _proc = HookProc;
        }

        public void Start()
        {
            if (_hook == IntPtr.Zero)
                _hook = SetWindowsHookEx(WH_MOUSE_LL, _proc, GetModuleHandle(null), 0);
        }

        public void Stop()
        {
            if (_hook != IntPtr.Zero)
                UnhookWindowsHookEx(_hook);
            _hook = IntPtr.Zero;
        }

        public void Dispose() => Stop();

        private IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            if (nCode >= 0)
            {
                var info = Marshal.PtrToStructure<MSLLHOOKSTRUCT>(lParam);
                if ((int)wParam == WM_LBUTTONDOWN)
                {
                    _down = info.pt;
                }
                else if ((int)wParam == WM_LBUTTONUP)
                {
                    bool dragged = Math.Abs(info.pt.X - _down.X) > 4 || Math.Abs(info.pt.Y - _down.Y) > 4;
                    bool doubleClick = info.time - _lastUp <= GetDoubleClickTime();
                    _lastUp = info.time;
                    // The hook must return at once; the selection is read off this thread.
                    if (dragged || doubleClick)
                        ThreadPool.QueueUserWorkItem(_ => ReadSelection());
                }
            }
            return CallNextHookEx(_hook, nCode, wParam, lParam);
        }

        private void ReadSelection()
        {
            try
            {
                Thread.Sleep(150); // the target program updates its selection after the button is up
                GetWindowThreadProcessId(GetForegroundWindow(), out uint pid);
                if (pid == Process.GetCurrentProcess().Id)
                    return;
                AutomationElement element = AutomationElement.FocusedElement;
                if (element != null && element.TryGetCurrentPattern(TextPattern.Pattern, out object pattern))
                {
                    string text = string.Join(" ", ((TextPattern)pattern).GetSelection().Select(r => r.GetText(-1))).Trim();
                    if (text.Length > 0)
                        TextSelected?.Invoke(text);
                }
            }
            catch (Exception)
            {
                // Programs without UI Automation text support give no selection.
            }
        }

        private delegate IntPtr LowLevelMouseProc(int nCode, IntPtr wParam, IntPtr lParam);

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT { public int X, Y; }

        [StructLayout(LayoutKind.Sequential)]
        private struct MSLLHOOKSTRUCT { public POINT pt; public uint mouseData, flags, time; public IntPtr dwExtraInfo; }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWindowsHookEx(int idHook, LowLevelMouseProc lpfn, IntPtr hMod, uint dwThreadId);

        [DllImport("user32.dll")]
        private static extern bool UnhookWindowsHookEx(IntPtr hhk);

        [DllImport("user32.dll")]
        private static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetModuleHandle(string lpModuleName);

        [DllImport("user32.dll")]
        private static extern uint GetDoubleClickTime();

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
    }
}
