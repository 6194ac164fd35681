/*
 * Code-behind for the main session user control; construction only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// AppSessionMainView.xaml 的交互逻辑
    /// </summary>
    public partial class AppSessionMainView : UserControl
    {
        public AppSessionMainView()
        {
            InitializeComponent();
        }
    }
}
