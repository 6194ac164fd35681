/*
 * Window sized once, at construction, to the rendered ActualWidth and ActualHeight of the window
 * passed in, which also becomes its owner; later resizes of that owner are not followed.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.Views
{
    /// <summary>
    /// DownloadProgressView.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadProgressView : Window
    {
        public DownloadProgressView(Window window)
        {
            InitializeComponent();
            Owner = window;
            Width = window.ActualWidth;
            Height = window.ActualHeight;
        }
    }
}
