using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using DeepSeekDeploy.Controls.Enums;

namespace DeepSeekDeploy.Controls.Toast
{
    /// <summary>
    /// 轻提示：无边框小窗，显示图标和文字，到时自动关闭。
    /// </summary>
    public class ToastView : Window
    {
        private readonly Window _owner;

        private ToastView(Window owner, string message, ToastIcons icon, ToastOptions options)
        {
            _owner = owner;
            WindowStyle = WindowStyle.None;
            // AllowsTransparency requires WindowStyle None and must be set before the window is
            // shown.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            // The toast does not take focus, so typing in the owner window carries on.
            ShowActivated = false;
            Topmost = true;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;

            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            string glyph = IconGlyph(icon);
            if (glyph != null)
            {
                panel.Children.Add(new TextBlock { Text = glyph, FontSize = options.IconSize, Foreground = options.Foreground, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 8, 0) });
            }
            panel.Children.Add(new TextBlock { Text = message, FontSize = options.FontSize, Foreground = options.Foreground, VerticalAlignment = VerticalAlignment.Center, TextWrapping = TextWrapping.Wrap, MaxWidth = 400 });
            Content = new Border { Background = options.Background, CornerRadius = new CornerRadius(6), Padding = new Thickness(16, 10, 16, 10), Child = panel };

            // Placement waits for Loaded because ActualWidth and ActualHeight are known only after
            // SizeToContent has measured the content.
            Loaded += (s, e) => PlaceCenter();
            // A Time of zero or less becomes 1 ms, because a negative interval throws; such a
            // toast closes almost at once.
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Math.Max(options.Time, 1)) };
            // Stopping first makes the timer fire only once.
            timer.Tick += (s, e) => { timer.Stop(); Close(); };
            timer.Start();
        }

        /// <summary>
        /// 在主窗口中间显示提示
        /// </summary>
        public static void Show(string message, ToastIcons icon = ToastIcons.None)
        {
            Show(Application.Current?.MainWindow, message, icon, new ToastOptions { Icon = icon });
        }

        /// <summary>
        /// 按选项显示提示；可在任何线程调用
        /// </summary>
        public static void Show(Window owner, string message, ToastIcons icon, ToastOptions options)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher != null && !dispatcher.CheckAccess())
            {
                dispatcher.BeginInvoke(new Action(() => Show(owner, message, icon, options)));
                return;
            }
            options = options ?? new ToastOptions();
            // The icon argument wins; without one the icon in the options is shown.
            var shown = icon != ToastIcons.None ? icon : options.Icon;
            // Only a visible owner is used, because WPF throws when Owner is set to a window that
            // has never been shown.
            var view = new ToastView(owner != null && owner.IsVisible ? owner : null, message, shown, options);
            if (view._owner != null)
                view.Owner = view._owner;
            view.Show();
        }

        /// <summary>
        /// OwnerCenter: centred on the owner window, or on the work area of its screen when it is
        /// maximised, minimised or missing.
        /// </summary>
        private void PlaceCenter()
        {
            Rect area;
            if (_owner != null && _owner.WindowState == WindowState.Normal)
                area = new Rect(_owner.Left, _owner.Top, _owner.ActualWidth, _owner.ActualHeight);
            else
                area = (_owner ?? this).GetCurrentScreenWorkArea();
            // Example: an area at Left 100 that is 1000 wide and a toast 200 wide give Left = 100
            // + (1000 - 200) / 2 = 500.
            Left = area.Left + (area.Width - ActualWidth) / 2;
            Top = area.Top + (area.Height - ActualHeight) / 2;
        }

        private static string IconGlyph(ToastIcons icon)
        {
            switch (icon)
            {
                case ToastIcons.Information: return "\u2139";
                case ToastIcons.Error: return "\u2716";
                case ToastIcons.Warning: return "\u26A0";
                case ToastIcons.Busy: return "\u231B";
                default: return null;
            }
        }
    }
}
