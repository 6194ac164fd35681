/*
 * Keeps the message area scrolled to its end. Once loaded, the control scrolls whenever the shared
 * GatherSourceModel collection from SimpleIoc changes or the AI manager reports a message, and
 * each scroll is dispatched onto the UI thread.
 */
using System.Windows.Controls;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Torlavex.UI;
using Common.Ai;
using DeepSeekDeployModels.Models;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// ContentControlView.xaml 的交互逻辑
    /// </summary>
    public partial class ContentControlView : UserControl
    {
        public ContentControlView()
        {
            InitializeComponent();

            this.Loaded += ContentControlView_Loaded;
        }

        private void ContentControlView_Loaded(object sender, RoutedEventArgs e)
        {
            var gatherSources = SimpleIoc.Default.GetInstance<ObservableCollection<GatherSourceModel>>();
            // Loaded can fire more than once, for example when the control is re-added to the
            // tree, so removing the handler first keeps one subscription per instance.
            gatherSources.CollectionChanged -= GatherSource_CollectionChanged;
            gatherSources.CollectionChanged += GatherSource_CollectionChanged;

            AiManager.Instance.MessageAction -= AiMessageMethod;
            AiManager.Instance.MessageAction += AiMessageMethod;
        }

        private void AiMessageMethod(string _message)
        {
            UIEx.RunOnUI(() =>
            {
                MyScrollViewer.ScrollToEnd();
            });
        }

        private void GatherSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UIEx.RunOnUI(() =>
            {
                MyScrollViewer.ScrollToEnd();
            });
        }
    }
}
