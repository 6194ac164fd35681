using DeepSeekDeploy.Controls.Models.Rag;
using GalaSoft.MvvmLight.Ioc;
using Torlavex.AIHelper;
using Torlavex.AI.RAG;
using Torlavex.AppBase.Extends;
using System.Windows;
using System.Windows.Controls;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Controls.Views.Rag;
using HandyControl.Data;
using System.Windows.Media.Media3D;
using System.Windows.Media.Animation;
using DeepSeekDeployModels.Helper;

namespace DeepSeekDeploy.Controls.Views.Rag
{
    /// <summary>
    /// CorrelationRagView.xaml 的交互逻辑
    /// </summary>
    public partial class CorrelationRagView : UserControl
    {
        /// <summary>
        /// No code-behind logic; behaviour comes from the XAML and its view model.
        /// </summary>
        public CorrelationRagView()
        {
            InitializeComponent();
        }
    }
}
