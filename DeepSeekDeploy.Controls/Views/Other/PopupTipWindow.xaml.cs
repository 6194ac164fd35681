/*
 * A dialog window: the parameterless constructor only loads the markup, and the second one also
 * makes the given PopupTipWindowModel its data context.
 */
using DeepSeekDeploy.Controls.Models.Other;
using System.Windows;

namespace DeepSeekDeploy.Controls.Views.Other
{
    /// <summary>
    /// PopupTipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PopupTipWindow : Window
    {
        public PopupTipWindow()
        {
            InitializeComponent();
        }

        public PopupTipWindow(PopupTipWindowModel model)
        {
            InitializeComponent();
            this.DataContext = model;
        }
    }
}
