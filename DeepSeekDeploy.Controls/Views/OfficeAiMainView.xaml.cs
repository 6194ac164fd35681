/*
 * Code-behind for the main window; construction only loads the window's XAML-defined content.
 */
using System.Windows;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// OfficeAiMainView.xaml 的交互逻辑
    /// </summary>
    public partial class OfficeAiMainView : Window
    {
        public OfficeAiMainView()
        {
            InitializeComponent();


        }
    }
}
