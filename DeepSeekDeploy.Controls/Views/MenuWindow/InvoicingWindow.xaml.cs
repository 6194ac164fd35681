/*
 * Shows a dialog owned by the application's main window and closes it when the close button is
 * clicked; no data context is set here.
 */
using System.Windows;

namespace DeepSeekDeploy.Controls.Views.MenuWindow
{
    /// <summary>
    /// InvoicingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InvoicingWindow : Window
    {
        public InvoicingWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
