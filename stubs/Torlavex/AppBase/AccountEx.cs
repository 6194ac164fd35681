// Stand-in for the vendor framework's account helpers (update, delete, device account). No account
// server here: updating changes nothing and deleting is refused.
using System;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.Models.Agents.BasisApis.GetTorlavexUserInfo;

namespace Torlavex.AppBase.Account
{
    public static class AccountManagerEx
    {
        /// <summary>No account server: the user is left as it is and false is returned.</summary>
        public static Task<bool> TryUpdateUserAsync(AccountManager account)
        {
            return Task.FromResult(false);
        }
    }

    public static class DeleteAccountEx
    {
        public static void OpenDeleteAccountTipWindow(AccountManager account, Window owner)
        {
            const string text = "账号服务不可用，无法注销账号。";
            if (owner != null)
                MessageBox.Show(owner, text);
            else
                MessageBox.Show(text);
        }
    }

    public static class TorlavexDeviceAccountEx
    {
        /// <summary>The device account id: made once for this machine and kept in the LocalStore.</summary>
        public static Task<TorlavexUserInfo> GetTorlavexDeviceUserInfoAsync(AccountManager account)
        {
            var store = AppManager.Current.DataManager.LocalStore;
            if (!store.TryGet("DeviceUserId", out string id) || string.IsNullOrEmpty(id))
            {
                id = Guid.NewGuid().ToString("N");
                store.Set("DeviceUserId", id);
            }
            return Task.FromResult(new TorlavexUserInfo { Id = id });
        }
    }
}
