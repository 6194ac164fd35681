/*
 * Loads the markup of the related-knowledge view and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views.Rag
{
    /// <summary>
    /// CorrelationRagView.xaml 的交互逻辑
    /// </summary>
    public partial class CorrelationRagView : UserControl
    {
        public CorrelationRagView()
        {
            InitializeComponent();
        }
    }
}
