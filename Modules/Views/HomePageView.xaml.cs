/*
 * Main home window that shows the invoicing button only to VIP users on the MicroCopilot platform.
 * It checks this on load and again whenever the account's user changes. The close button hides the
 * window rather than closing it, and a non-VIP user may first be shown a retention dialog. An
 * actual close shuts down the chat client and asks the model service to stop.
 */
using Modules.Helpers;
using Modules.Tools;
using Torlavex.AppBase;
using Torlavex.Models.App;
using Torlavex.UI;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Modules.Views
{
    /// <summary>
    /// HomePageView.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageView : Window
    {
        public HomePageView()
        {
            InitializeComponent();
            this.Loaded += HomePageView_Loaded;
            // An event handler on the account object keeps this window reachable for as long as
            // that account object lives.
            AppManager.Current.Account.UserChanged += Account_UserChanged;
        }

        private void HomePageView_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppManager.Current.Account.User.IsVip && AppManager.Current.AppInfo.Platform == PublishPlatform.MicroCopilot)
            {
                btnInvoicing.Visibility = Visibility.Visible;
            }
            else
            {
                btnInvoicing.Visibility = Visibility.Collapsed;
            }
        }

        private void Account_UserChanged(object sender, EventArgs e)
        {
            // The same visibility rule as in the Loaded handler, handed to UIEx.RunOnUI because
            // btnInvoicing is a UI element.
            UIEx.RunOnUI(() =>
            {
                if (AppManager.Current.Account.User.IsVip && AppManager.Current.AppInfo.Platform == PublishPlatform.MicroCopilot)
                {
                    btnInvoicing.Visibility = Visibility.Visible;
                }
                else
                {
                    btnInvoicing.Visibility = Visibility.Collapsed;
                }
            });
        }
        private void UserInfo_Click(object sender, RoutedEventArgs e)
        {
            new UserInfoView { Owner = this }.ShowDialog();
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            //用户无会员
            if (!AppManager.Current.Account.User.IsVip)
            {
                bool haveDialog = PayHelper.OpenExitCloseRetentionWindow();
                // When PayHelper returns true, the window is left as it is instead of being
                // hidden.
                if (haveDialog) { return; }
            }
            Hide();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            DeepSeekDeploy.Controls.Models.ModelVm.Instance.Manager.CloseChatClient();
            // The task from StopServiceAsync is discarded, so closing does not wait for the
            // service to stop.
            var _ =  DeepSeekDeploy.Controls.Models.ModelVm.Instance.Manager.StopServiceAsync();
        }
    }
}
