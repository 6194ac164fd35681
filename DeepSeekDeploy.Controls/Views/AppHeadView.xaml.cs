/*
 * Drives the window's title bar: close, maximize, minimize, compact-mode toggle and new-chat
 * buttons, plus an invoicing button whose visibility depends on account status. The invoicing rule
 * is applied once when the control loads and again whenever the signed-in user changes; the second
 * case runs on the UI thread. When closing, non-VIP users are first asked through a shared event
 * whether to stay. The close then calls ReturnWindow on the AppLeftViewModel from SimpleIoc and
 * hides the hosting window rather than closing it.
 */
using System.Windows;
using System.Windows.Controls;
using Torlavex.AppBase;
using DeepSeekDeploy.Controls.Models;
using GalaSoft.MvvmLight.Ioc;
using DeepSeekDeploy.Event;
using Torlavex.UI;
using Torlavex.Models.App;
using Common.Ai;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// 头部区域-包括最大化、最小化、关闭按钮功能
    /// </summary>
    public partial class AppHeadView : UserControl
    {
        public AppHeadView()
        {
            InitializeComponent();
            this.Loaded += AppHeadView_Loaded;

            AppManager.Current.Account.UserChanged += Account_UserChanged;
        }

        private void Account_UserChanged(object sender, System.EventArgs e)
        {
            UIEx.RunOnUI(() =>
            {
                // The button shows only for a VIP user on the matching publish platform. This
                // condition mirrors the one in the Loaded handler, so a change to one belongs in
                // both.
                if (AppManager.Current.Account.User.IsVip && AppManager.Current.AppInfo.Platform == PublishPlatform.DeepSeekDeploy)
                {
                    btnInvoicing.Visibility = Visibility.Visible;
                }
                else
                {
                    btnInvoicing.Visibility = Visibility.Hidden;
                }
            });
        }

        private void AppHeadView_Loaded(object sender, RoutedEventArgs e)
        {
            if (AppManager.Current.Account.User.IsVip && AppManager.Current.AppInfo.Platform == PublishPlatform.DeepSeekDeploy)
            {
                btnInvoicing.Visibility = Visibility.Visible;
            }
            else
            {
                btnInvoicing.Visibility = Visibility.Hidden;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            if(!AppManager.Current.Account.User.IsVip)
            {
                var isContinue = Events.OpenExitVipAction?.Invoke();
                // A true answer from the exit-VIP prompt cancels the close and leaves the window
                // as it is.
                if (isContinue.Value)
                    return;
            }
            var _ViewModel = SimpleIoc.Default.GetInstance<AppLeftViewModel>();
            _ViewModel.ReturnWindow();

            //父窗口隐藏
            System.Windows.Window.GetWindow(this)?.Hide();
        }

        private void Max_Click(object sender, RoutedEventArgs e)
        {

            //最大化界面
            System.Windows.Window window = System.Windows.Window.GetWindow(this);
            window.WindowState = System.Windows.WindowState.Maximized;

        }

        /// <summary>
        /// 小窗模式切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SmallWindow_Click(object sender, RoutedEventArgs e)
        {
            //切换小窗口模式
            GlobalConfig.IsSmallMode = !GlobalConfig.IsSmallMode;

            // Other views, such as the default session panel, listen to this event to hide or show
            // their own buttons; the new-chat button here appears only in compact mode.
            Events.IsSmallModeAction.Invoke(GlobalConfig.IsSmallMode);

            if (GlobalConfig.IsSmallMode)
            {
                this.btnNewChat.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnNewChat.Visibility = Visibility.Hidden;
            }
        }

        private void Min_Click(object sender, RoutedEventArgs e)
        {
            //最小化界面
            System.Windows.Window window = System.Windows.Window.GetWindow(this);
            window.WindowState = System.Windows.WindowState.Minimized;
        }

        private void NewChat_Click(object sender, RoutedEventArgs e)
        {
            //创建新对话
            Events.NewAgentDialogueAction?.Invoke("新对话");
        }
    }
}
