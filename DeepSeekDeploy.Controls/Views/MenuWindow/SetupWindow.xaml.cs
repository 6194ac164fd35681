/*
 * Lets the user choose the download source and delete all history. On load, the window restores
 * the saved choice from the local store into the combo box, then subscribes to selection changes.
 * Each change writes "Tencent" or "Default" to both the shared model manager and the local store.
 * Deleting closes the window and sends a message for the conversation list to handle.
 */
using DeepSeekDeploy.Controls.MessageEvent;
using DeepSeekDeploy.Controls.Models;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Torlavex.AppBase;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views.MenuWindow
{
    /// <summary>
    /// SetupWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SetupWindow : Window
    {

        public string AppIcon32Path => "pack://application:,,,/Modules;component/Images/Icon/logo32px.png";
        public SetupWindow()
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            //界面加载方法
            this.Loaded += SetupWindow_Loaded;
            //加载属性
            this.DataContext = this;
        }


        private void SetupWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // A missing key, or any stored value other than the two known ones, leaves the combo
            // box at whatever selection the XAML gives it.
            if (AppManager.Current.DataManager.LocalStore.TryGet<string>("DownloadSourceType", out string downloadSourceType))
            {
             
                if (downloadSourceType.Equals("Tencent"))
                {
                    downloadSource.SelectedIndex = 1;
                }
                else if (downloadSourceType.Equals("Default"))
                {
                    downloadSource.SelectedIndex = 0;
                }
            }
            // The handler is subscribed only after the saved index is applied, so restoring it
            // does not fire ComboBox_SelectionChanged and write the same value back.
            downloadSource.SelectionChanged += ComboBox_SelectionChanged;
        }



        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every index other than 1, including -1 when nothing is selected, is stored as
            // Default.
            if (downloadSource.SelectedIndex == 1)
            {
                ModelVm.Instance.Manager.DownloadSourceType = "Tencent";
                AppManager.Current.DataManager.LocalStore.Set<string>("DownloadSourceType", "Tencent");

            }
            else
            {
                ModelVm.Instance.Manager.DownloadSourceType = "Default";
                AppManager.Current.DataManager.LocalStore.Set<string>("DownloadSourceType", "Default");
            }
        }



        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 删除全部历史记录：先关闭设置窗口，再发消息给会话列表，由它在对话窗口里确认并删除。
        /// </summary>
        private void DeleteAllData_Click(object sender, RoutedEventArgs e)
        {
            Close();
            // The list's view model receives the message; opened from the home page or the tray
            // the chat window may not have made it yet.
            SimpleIoc.Default.GetInstance<ConversationListViewModel>();
            Dispatcher.BeginInvoke(new Action(() => Messenger.Default.Send(new DeleteAllData("DeleteAll"))));
        }
    }
}
