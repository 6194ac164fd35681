/*
 * Main window that switches between two layouts when the shared Events.IsSmallModeAction fires: a
 * compact 480 by 560 layout with the left grid column hidden, and a 1200 by 830 layout with that
 * column restored. It also starts a GlobalSelectionService, whose TextSelected event places the
 * SelectionActionView toolbar, carrying the selected text, next to the mouse pointer. The service
 * is disposed when the window closes. The left column's width is captured on Loaded, so restoring
 * the normal layout relies on Loaded having run first.
 */
using DeepSeekDeploy.Event;
using Modules.Tools;
using Modules.ViewModels;
using Torlavex.Common;
using Torlavex.UI;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Modules.Views
{
    /// <summary>
    /// OfficeAiMainView.xaml 的交互逻辑
    /// </summary>
    public partial class OfficeAiMainView : Window
    {
        private double _originalWidth;
        private double _originalHeight;
        /// <summary>
        /// Captured in OfficeAiMainView_Loaded and put back when the window leaves small mode.
        /// </summary>
        private GridLength _originalLeftColumnWidth;
        private double _originalLeftColumnMaxWidth;
        private GlobalSelectionService _selectionService;
        private SelectionActionView _actionView;

        public OfficeAiMainView()
        {
            InitializeComponent();
            _originalWidth = Width;
            _originalHeight = Height;
            Loaded += OfficeAiMainView_Loaded;
            //自适应容器的大小变化事件
            Events.IsSmallModeAction -= IsSmallModeHandler;
            // Removing the handler before adding it keeps this instance subscribed to the shared
            // event at most once.
            Events.IsSmallModeAction += IsSmallModeHandler;
            // 全局划词：其他程序里选中的文字弹出“问AI”工具栏；窗口关闭时卸下钩子。
            _selectionService = new GlobalSelectionService();
            _selectionService.TextSelected += OnTextSelected;
            _selectionService.Start();
            Closed += (s, e) => _selectionService.Dispose();
        }

        private void OnTextSelected(string text)
        {
            if (string.IsNullOrEmpty(text)) return;

            // Dispatcher.Invoke runs the block on the application's UI thread and blocks the
            // calling thread until the block finishes.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // One toolbar window is created on first use and then reused; it hides itself when
                // deactivated rather than closing.
                if (_actionView == null)
                {
                    _actionView = new SelectionActionView();
                }

                var vm = _actionView.DataContext as SelectionActionViewModel;
                if (vm != null)
                {
                    vm.SelectedText = text;
                }

                // The cursor position is in device pixels; the window's DPI scale turns it into
                // WPF units.
                var cursor = System.Windows.Forms.Cursor.Position;
                var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
                // For example, a cursor at (1500, 900) device pixels with 150% scaling becomes
                // (1000, 600), so the toolbar is placed at (1010, 610).
                var point = new Point(cursor.X / dpi.DpiScaleX, cursor.Y / dpi.DpiScaleY);
                _actionView.Left = point.X + 10;
                _actionView.Top = point.Y + 10;

                // 简单的屏幕边界检查
                if (_actionView.Left + _actionView.Width > SystemParameters.VirtualScreenWidth)
                {
                    // If the toolbar would run past the right edge of the virtual screen, it moves
                    // to the left of the cursor, keeping the same 10-unit gap.
                    _actionView.Left = point.X - _actionView.Width - 10;
                }
                if (_actionView.Top + _actionView.Height > SystemParameters.VirtualScreenHeight)
                {
                    _actionView.Top = point.Y - _actionView.Height - 10;
                }

                _actionView.Show();
                _actionView.Activate();
            });
        }
        /// <summary>
        /// 自适应
        /// </summary>
        /// <param name="isSmallMode"></param>
        private void IsSmallModeHandler(bool isSmallMode)
        {
            if(!(Content is Grid grid))
            {
                return;
            }
            if(isSmallMode)
            {
                #region 最大化调整
                // Leaving the maximized state first lets the fixed 480 by 560 size take effect on
                // the visible window.
                if (WindowState== WindowState.Maximized)
                {
                    WindowState= WindowState.Normal;
                }
                Width = 480;
                Height = 560;

                // Expand right panel
                grid.ColumnDefinitions[0].Width = new GridLength(0);
                // A MaxWidth of 0 caps the column at zero whatever its Width is.
                grid.ColumnDefinitions[0].MaxWidth = 0;
                #endregion
            }
            else
            {
                #region 恢复最大化
                WindowState = WindowState.Normal;
                Width = 1200;
                Height = 830;
                grid.ColumnDefinitions[0].Width = _originalLeftColumnWidth;
                // MaxWidth is reset to a fixed 280, not to the value captured on load.
                grid.ColumnDefinitions[0].MaxWidth = 280;
                #endregion
            }
        }

        private void OfficeAiMainView_Loaded(object sender, RoutedEventArgs e)
        {
            if (Content is Grid grid)
            {
                _originalLeftColumnWidth = grid.ColumnDefinitions[0].Width;
                _originalLeftColumnMaxWidth = grid.ColumnDefinitions[0].MaxWidth;
            }
        }
    }
}
