/*
 * Code-behind for the ModelView user control; its constructor only loads the content defined in
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Modules.Views
{
    /// <summary>
    /// ModelView.xaml 的交互逻辑
    /// </summary>
    public partial class ModelView : UserControl
    {
        public ModelView()
        {
            InitializeComponent();
        }
    }
}
