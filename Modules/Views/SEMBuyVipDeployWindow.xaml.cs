/*
 * Code-behind for SEMBuyVipDeployWindow, containing only the constructor that builds the window
 * from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.Views
{
    /// <summary>
    /// SEMBuyVipDeployWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SEMBuyVipDeployWindow : Window
    {
        public SEMBuyVipDeployWindow()
        {
            InitializeComponent();
        }
    }
}
