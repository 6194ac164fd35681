/*
 * Code-behind for the NewBuyVipWindow window, with no logic beyond loading the layout defined in
 * its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.Views
{
    /// <summary>
    /// NewBuyVipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewBuyVipWindow : Window
    {
        public NewBuyVipWindow()
        {
            InitializeComponent();
        }
    }
}
