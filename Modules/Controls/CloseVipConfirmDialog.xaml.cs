using System.Windows;

namespace Modules.Controls
{
    /// <summary>
    /// 关闭会员窗口前的确认：true 表示关闭会员窗口，false 表示留下继续开通。
    /// </summary>
    public partial class CloseVipConfirmDialog : Window
    {
        public CloseVipConfirmDialog(Window owner)
        {
            InitializeComponent();
            if (owner != null && owner.IsVisible)
            {
                Owner = owner;
            }
            else
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // 直接关掉窗口（Alt+F4）也回答 false：调用方直接读 ShowDialog() 的值。
            if (DialogResult == null)
            {
                DialogResult = false;
            }
            base.OnClosing(e);
        }
    }
}
