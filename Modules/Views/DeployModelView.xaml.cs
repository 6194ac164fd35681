/*
 * Code-behind for the DeployModelView user control, whose constructor only builds the content
 * defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.Views
{
    /// <summary>
    /// DeployModelView.xaml 的交互逻辑
    /// </summary>
    public partial class DeployModelView : UserControl
    {
        public DeployModelView()
        {
            InitializeComponent();
        }
    }
}
