/*
 * Window whose image opens the Tips element while the mouse is over it and closes it when the
 * mouse leaves, through the MouseEnter and MouseLeave handlers below.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Modules.Views
{
    /// <summary>
    /// UninstallRetentionPage.xaml 的交互逻辑
    /// </summary>
    public partial class UninstallRetentionPage : Window
    {
        public UninstallRetentionPage()
        {
            InitializeComponent();
        }

        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Tips.IsOpen = true;
        }

        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Tips.IsOpen = false;
        }
    }
}
