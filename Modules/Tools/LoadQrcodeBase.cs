using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Pay;
using Torlavex.Common;
using Torlavex.Models.App;
using System;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

namespace Modules.Tools
{
    /// <summary>
    /// Base view model for QR payment windows: builds the order QR code and flags when it expires.
    /// </summary>
    public class LoadQrcodeBase : GoodsWindowVm
    {
        #region 字段属性
        private bool isQrCodeExpired = false;

        public string QrcodeUrl { get => @"pack://application:,,,/Modules;component/Images/ContactUs/serviceman-wx-qrcode.png"; }
        #endregion

        #region 显示系统logo图标
        public string AppLogoPath72
        {
            get => @"pack://application:,,,/Modules;component/Images/Icon/logo72px.png";
            set { }
        }
        public string AppLogoPath32
        {
            get => @"pack://application:,,,/Modules;component/Images/Icon/logo32px.png";
            set { }
        }
        public override string WindowName => "";
        #endregion

        /// <summary>
        /// 二维码是否过期
        /// </summary>
        public bool IsQrCodeExpired
        {
            get => isQrCodeExpired;
            set => SetValue(ref isQrCodeExpired, value);
        }

        public LoadQrcodeBase()
        {
            // The subscription is never removed, so the payment service keeps every instance
            // alive.
            AppManager.Current.Payment.AutoQueryQrcodePayStateExpired += Payment_AutoQueryQrcodePayStateExpired;
        }

        private void Payment_AutoQueryQrcodePayStateExpired(object sender, PayArgs e)
        {
            IsQrCodeExpired = true;
        }

        /// <summary>
        /// IsQrCodeExpired is cleared only after the new code loads, so the expired overlay stays
        /// visible while loading.
        /// </summary>
        public ICommand RefreshQrCodeCommand => EnsureCommand(RefreshQrCode);

        private async void RefreshQrCode()
        {
            await LoadQrcodeAsync();
            IsQrCodeExpired = false;
        }

        protected override Task LoadPayTypesAsync()
        {
            var payTypeInfos = AppManager.Current.Payment.GetAllPayTypes();
            PayTypeCollection.Clear();

            // Pay types are listed in reverse order, so the default selection is the last type
            // returned.
            foreach (var payType in payTypeInfos.Reverse())
            {
                PayTypeCollection.Add(payType);
            }

            SelectedPayTypeInfo = PayTypeCollection.FirstOrDefault();

            return Task.CompletedTask;
        }

        private PayType GetCurrentPayType()
        {
            if (AppManager.Current.Account.User.AccountType == AccountType.IdeTrial)
            {
                // Trial and WeChat accounts get a fixed pay type whatever the selection. If that
                // type is not in the collection, FirstOrDefault returns null and this throws.
                return PayTypeCollection.FirstOrDefault(p => p.PayType == PayType.TrialWx).PayType;
            }
            else if (AppManager.Current.Account.User.AccountType == AccountType.Wechat)
            {
                return PayTypeCollection.FirstOrDefault(p => p.PayType == PayType.DesktopWx).PayType;
            }

            return SelectedPayTypeInfo.PayType;
        }

        protected override async Task LoadQrcodeAsync()
        {
            if (AppManager.Current.Account.IsLogin == false)
            {
                return;
            }

            // No order is made outside QR mode or when no goods item is selected.
            if (!IsQrcodePayMode || string.IsNullOrWhiteSpace(SelectedGoods?.Id))
            {
                return;
            }

            IsQrcodeLoading = true;
            QrcodeError = false;
            try
            {
                var orderInfo = new OrderInfo
                {
                    GoodsId = SelectedGoods.Id,
                    PayType = GetCurrentPayType(),
                    Price = SelectedGoods.Price,
                    GoodsType = SelectedGoods.GoodsType,
                    BuyCount = SelectedGoods.BuyCount,
                    FunctionId = SelectedGoods.FunctionId,
                    Source = this.Source,
                };
                // On any failure the image is cleared and QrcodeError is set, so the view can show
                // the error state.
                QrcodeImage = (await AppManager.Current.Payment.CreateQrcodeOrderAsync(orderInfo, Window)).QrcodeImage;
            }
            catch
            {
                QrcodeImage = null;
                this.QrcodeError = true;
            }
            // Runs after both success and a caught failure, but is skipped if Window or the result
            // is null and the exception escapes the catch.
            IsQrcodeLoading = false;
        }
    }
}
