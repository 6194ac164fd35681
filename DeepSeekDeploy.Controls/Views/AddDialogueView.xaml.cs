/*
 * Loads the XAML layout of a dialogue-adding user control and holds an empty handler with the
 * signature of the control's Loaded event.
 */
using System.Windows;
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// AddDialogueView.xaml 的交互逻辑
    /// </summary>
    public partial class AddDialogueView : UserControl
    {
        public AddDialogueView()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
