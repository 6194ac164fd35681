using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.Views
{
    /// <summary>
    /// AgentBuyVipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AgentBuyVipWindow : Window
    {
        /// <summary>
        /// Builds the controls declared in the markup.
        /// </summary>
        public AgentBuyVipWindow()
        {
            InitializeComponent();
        }
    }
}
