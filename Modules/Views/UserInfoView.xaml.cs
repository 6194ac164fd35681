/*
 * Code-behind for UserInfoView, which HomePageView opens as a modal dialog owned by the home
 * window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.Views
{
    /// <summary>
    /// UserInfoView.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoView : Window
    {
        public UserInfoView()
        {
            InitializeComponent();
        }
    }
}
