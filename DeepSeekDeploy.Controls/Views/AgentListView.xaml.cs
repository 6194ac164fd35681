/*
 * Code-behind for an agent list user control; it only builds the XAML-defined layout.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// AgentListView.xaml 的交互逻辑
    /// </summary>
    public partial class AgentListView : UserControl
    {
        public AgentListView()
        {
            InitializeComponent();
        }
    }
}
