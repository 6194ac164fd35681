/*
 * Code-behind for the CloseRetentionBWindow window; its constructor only loads the layout defined
 * in XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.Views
{
    /// <summary>
    /// CloseRetentionBWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CloseRetentionBWindow : Window
    {
        public CloseRetentionBWindow()
        {
            InitializeComponent();
        }
    }
}
