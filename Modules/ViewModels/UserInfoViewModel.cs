/*
 * Backs a personal-center window whose commands refresh, log in, log out, delete the account, open
 * the VIP purchase view and close the window. Loaded stores the hosting window and fetches the
 * device user's Id into an observable property. Exit and Close depend on that stored window. A
 * payment-event subscription refreshes the account after each successful payment.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modules.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.AppBase.Common;
using Torlavex.Models.Agents.BasisApis.GetTorlavexUserInfo;
using Torlavex.Models.App;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using ToastHelper = HandyControl.Controls.Toast;

namespace Modules.ViewModels
{
    public partial class UserInfoViewModel : ObservableObject
    {
        #region 属性与字段
        private System.Windows.Window Window { get; set; }

        [ObservableProperty]
        private string deviceUserId;
        #endregion

        public UserInfoViewModel()
        {
            // Removing the handler first keeps this instance from being attached to the payment
            // event twice.
            AppManager.Current.Payment.PayEvent -= Payment_PayEvent;
            AppManager.Current.Payment.PayEvent += Payment_PayEvent;
        }

        private async void Payment_PayEvent(object sender, PayArgs e)
        {
            if (e.PayState == PayState.Success)
            {
                await AccountManagerEx.TryUpdateUserAsync(AppManager.Current.Account);
            }
        }

        #region 命令
        /// <summary>
        /// The toolkit generates a RefreshCommand property from this method, and each other
        /// attributed method gets a matching command.
        /// </summary>
        [RelayCommand]
        private async Task Refresh()
        {
            await AccountManagerEx.TryUpdateUserAsync(AppManager.Current.Account);
        }

        [RelayCommand]
        private void DeleteAccount()
        {
            DeleteAccountEx.OpenDeleteAccountTipWindow(AppManager.Current.Account, null);
        }

        [RelayCommand]
        private async Task AccountLogin()
        {
            // The user data is refreshed only when login reports success.
            if (await AppManager.Current.Account.LoginAsync(Application.Current.MainWindow))
            {
                await AccountManagerEx.TryUpdateUserAsync(AppManager.Current.Account);
            }
        }

        [RelayCommand]
        private async Task Exit()
        {
            // Logout is awaited before closing. If Loaded never ran, Window is null and nothing
            // closes.
            await AppManager.Current.Account.LogoutAsync();
            Window?.Close();
        }

        [RelayCommand]
        private void BuyVIP()
        {
            Modules.Helpers.PayHelper.ShowVipView("个人中心点击");
        }

        [RelayCommand]
        private async Task Loaded(System.Windows.Window window)
        {
            Window = window;
            var user = await TorlavexDeviceAccountEx.GetTorlavexDeviceUserInfoAsync(AppManager.Current.Account);
            this.DeviceUserId = user.Id;
        }

        [RelayCommand]
        private void Close()
        {
            Window?.Close();
        }
        #endregion

    }
}
