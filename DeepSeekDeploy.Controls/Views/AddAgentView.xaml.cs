/*
 * Code-behind for an agent-adding user control; it only loads the XAML-defined layout.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// AddAgentView.xaml 的交互逻辑
    /// </summary>
    public partial class AddAgentView : UserControl
    {
        public AddAgentView()
        {
            InitializeComponent();
        }
    }
}
