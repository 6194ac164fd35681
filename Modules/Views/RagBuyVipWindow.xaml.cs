/*
 * Code-behind for RagBuyVipWindow; the constructor only loads the window's XAML layout, and no
 * other behavior is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.Views
{
    /// <summary>
    /// RagBuyVipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RagBuyVipWindow : Window
    {
        public RagBuyVipWindow()
        {
            InitializeComponent();
        }
    }
}
