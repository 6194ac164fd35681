/*
 * Code-behind for the tip content shown by the dialog helper; it only loads its layout.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// PopupTipView.xaml 的交互逻辑
    /// </summary>
    public partial class PopupTipView : UserControl
    {
        public PopupTipView()
        {
            InitializeComponent();
        }
    }
}
