/*
 * Code-behind for the right-side panel; construction only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// 右侧界面文件管理以及智能体助手切换
    /// 只存在文件处理、智能体助手功能
    /// </summary>
    public partial class AppRightView : UserControl
    {
        public AppRightView()
        {
            InitializeComponent();
        }
    }
}
