/*
 * Code-behind for the left panel; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    public partial class AppLeftView : UserControl
    {
        public AppLeftView()
        {
            InitializeComponent();
        }
    }
}
