/*
 * Backs the application header. Each command opens one destination: the VIP prompt through
 * Events.OpenVipAction, a guide web page, the account login, or one of four modal windows. The
 * commands are created once in the constructor and share no state. The guide is only for VIP
 * users, and non-VIP users get the VIP prompt instead.
 */
using DeepSeekDeploy.Controls.Views.MenuWindow;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Torlavex.AppBase;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Models
{
    public class AppHeadViewModel : ViewModelBase
    {
        public ICommand OpenVipWindowCommand { get; }
        public ICommand OpenAIPracticalGuideCommand { get; }
        public ICommand OpenAboutUsCommand { get; }
        public ICommand OpenInvoicingCommand { get; }
        public ICommand OpenContactUsCommand { get; }
        public ICommand OpenSetupCommand { get; }
        public ICommand OpenUserWindowCommand { get; }
        public AppHeadViewModel()
        {
            OpenVipWindowCommand = new RelayCommand(OpenVipWindow);
            OpenAIPracticalGuideCommand = new RelayCommand(OpenAIPracticalGuide);
            OpenAboutUsCommand = new RelayCommand(OpenAboutUs);
            OpenInvoicingCommand = new RelayCommand(OpenInvoicing);
            OpenContactUsCommand = new RelayCommand(OpenContactUs);
            OpenSetupCommand = new RelayCommand(OpenSetup);
            OpenUserWindowCommand = new RelayCommand(OpenUserWindow);
        }

        /// <summary>
        /// The string passed to OpenVipAction labels where the prompt came from. On platforms other
        /// than Windows nothing happens. Any exception, including one from a missing account or
        /// user, is swallowed without feedback.
        /// </summary>
        private void OpenAIPracticalGuide()
        {
            try
            {
                if (!AppManager.Current.Account.User.IsVip)
                {
                    Event.Events.OpenVipAction("AI实战指南");
                }
                else
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // UseShellExecute must be true so the URL opens in the default browser.
                        // Without it, Process.Start would try to run the URL as an executable.
                        var res = new System.Diagnostics.ProcessStartInfo("https://guide.example/ds_instructions/index.html")
                        {
                            UseShellExecute = true
                        };
                        System.Diagnostics.Process.Start(res);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void OpenUserWindow()
        {
            try
            {
                // The main window is passed as the command parameter. Any exception from the login
                // command is swallowed.
                AppManager.Current.Account.LoginCommand.Execute(Application.Current.MainWindow);
            }
            catch (Exception)
            {
            }
        }

        private void OpenVipWindow()
        {
            //打开VIP窗口
            Event.Events.OpenVipAction("主页点击VIP按钮");
        }

        private void OpenAboutUs()
        {
            // ShowDialog blocks until the window closes, and the same pattern applies to the three
            // methods below.
            var window = new AboutUsWindow();
            window.ShowDialog();
        }
        private void OpenInvoicing()
        {
            var window = new InvoicingWindow();
            window.ShowDialog();
        }
        private void OpenContactUs()
        {
            var window = new ContactUsWindow();
            window.ShowDialog();
        }
        private void OpenSetup()
        {
            var window = new SetupWindow();
            window.ShowDialog();
        }
    }
}
