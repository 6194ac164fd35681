using System.Windows;

namespace Modules.Controls
{
    /// <summary>
    /// 确认框：确认按钮回答 true，取消按钮（或 Esc）回答 false。
    /// </summary>
    public partial class ConfirmDialog : Window
    {
        public ConfirmDialog(Window owner, string message, string okText, string cancelText)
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
            txtMessage.Text = message;
            btnOk.Content = okText;
            btnCancel.Content = cancelText;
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
