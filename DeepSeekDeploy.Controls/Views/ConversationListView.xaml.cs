/*
 * Code-behind for the conversation list user control; construction only loads its XAML layout.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// ConversationListView.xaml 的交互逻辑
    /// </summary>
    public partial class ConversationListView : UserControl
    {
        public ConversationListView()
        {
            InitializeComponent();
        }
    }
}
