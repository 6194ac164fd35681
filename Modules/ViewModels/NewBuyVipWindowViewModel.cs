/*
 * Drives a VIP purchase window with a countdown and coupon prices. A static timer, started by each
 * constructed instance, ticks about every 41 ms and rewrites four display strings with the time
 * left until 23:59:59 today. LoadGoodsAsync fetches the permanent goods twice: once for the
 * highest price, which plus the coupon becomes the original price, and once to pick the first
 * item, from which the two discount figures are derived. The Loaded command stores the window that
 * the close and login paths later close.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Modules.Config;
using Torlavex.AppBase;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;
using Modules.Controls;
using Torlavex.AppBase.Pay;
using Modules.Goods;
using Modules.Helpers;
using Modules.Tools;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;

namespace Modules.ViewModels
{
    internal class NewBuyVipWindowViewModel : LoadQrcodeBase
    {
        /// <summary>
        /// Static, so every instance shares one timer, and each constructor adds another Tick
        /// handler to it.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };
        private string _firstNum = "0", _secondNum = "0", _thirdNum = "0", _fourthNum = "0";
        public bool IsShowConfirm { get; set; } = false;
        public string FirstNum
        {
            get { return _firstNum; }
            set { this.SetValue(ref _firstNum, value); }
        }

        public string SecondNum
        {
            get { return _secondNum; }
            set { this.SetValue(ref _secondNum, value); }
        }

        public string ThirdNum
        {
            get { return _thirdNum; }
            set { this.SetValue(ref _thirdNum, value); }
        }

        public string FourthNum
        {
            get { return _fourthNum; }
            set { this.SetValue(ref _fourthNum, value); }
        }

        private void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            CalculateTime();
        }

        private void CalculateTime()
        {
            var endDate = DateTime.Today.Add(new TimeSpan(23, 59, 59));
            var nowDate = DateTime.Now;

            var timeSpan = endDate - nowDate;
            var day = timeSpan.Days;
            var hours = timeSpan.Hours;
            var minutes = timeSpan.Minutes;
            var seconds = timeSpan.Seconds;
            var milliseconds = timeSpan.Milliseconds;

            // Under two days left, days fold into hours and the last slot shows milliseconds, so 5
            // h 3 min 2.45 s gives 05, 03, 02, 450. From two days on, the slots show days, hours,
            // minutes and seconds instead.
            if (day < 2)
            {
                hours += day * 24;
                FirstNum = string.Format("{0:D2}", hours);
                SecondNum = string.Format("{0:D2}", minutes);
                ThirdNum = string.Format("{0:D2}", seconds);
                FourthNum = string.Format("{0:D3}", milliseconds);
            }
            else
            {
                FirstNum = string.Format("{0:D2}", day);
                SecondNum = string.Format("{0:D2}", hours);
                ThirdNum = string.Format("{0:D2}", minutes);
                FourthNum = string.Format("{0:D2}", seconds);

            }
        }

        /// <summary>
        /// Coupon amount, added to the top goods price to form OrgPrice and subtracted again in
        /// both discount figures.
        /// </summary>
        private int _coupon = 188;

        /// <summary>
        /// Shown until LoadGoodsAsync replaces it with the fetched price.
        /// </summary>
        private decimal orgPrice = 59;

        private decimal _couponStacking;
        private decimal _couponPrice;

        public NewBuyVipWindowViewModel()
        {
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
            _dispatcherTimer.Start();
        }
        public override string WindowName => "部署VIP";

        protected override async Task LoadGoodsAsync()
        {
            if (IsInDesignMode)
                return;
            IsGoodsLoading = true;
            try
            {
                // With a top price of 159 and the 188 coupon, OrgPrice is 347, and a selected item
                // costing 99 gives CouponStacking 347 - 99 - 188 = 60 and CouponPrice 347 - 188 =
                // 159. An exception at any step leaves the later values as they were, and finally
                // still clears the loading flag.
                OrgPrice = await GetPermanentVipPrice();
                GoodsInfo[] goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
                GoodsInfo tmpGoods = goods?.FirstOrDefault();
                SelectGoods(tmpGoods);
                CouponStacking = OrgPrice - tmpGoods.Price - Coupon;
                CouponPrice = OrgPrice - Coupon;
            }
            catch
            {

            }
            finally
            {
                IsGoodsLoading = false;
            }
        }

        public int Coupon
        {
            get => _coupon;
            set => this.SetValue(ref _coupon, value);
        }

        public decimal CouponStacking
        {
            get => _couponStacking;
            set => this.SetValue(ref _couponStacking, value);
        }

        public decimal CouponPrice
        {
            get => _couponPrice;
            set => this.SetValue(ref _couponPrice, value);
        }

        public decimal OrgPrice
        {
            get => orgPrice;
            set => this.SetValue(ref orgPrice, value);
        }

        private QrcodeModel CurrentQrcodeModel { get; set; }

        public ICommand LoadedCommand => EnsureCommand<Window>(LoadedCommandHandler);

        public ICommand LoginCommand => EnsureCommand(LoginCommandHandler);

        public ICommand CloseCommand => EnsureCommand(CloseCommandHandler);

        private void LoadedCommandHandler(Window window)
        {
            Window = window;
        }

        private async Task<decimal> GetPermanentVipPrice()
        {
            GoodsInfo[] goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(AllGoods.GetPermanentNormalGoods());
            return goods.Max(g => g.Price) + Coupon;
        }

        /// <summary>
        /// Returns the same id list GetPermanentVipPrice uses, so the selected goods is the first
        /// entry of that list.
        /// </summary>
        private string[] GetItemPriceById()
        {
            return AllGoods.GetPermanentNormalGoods();
        }

        private void CloseCommandHandler()
        {
            // With the confirm flag on, the window closes only when the confirm dialog returns
            // true.
            if (IsShowConfirm)
            {
                bool? confirmResult = new CloseVipConfirmDialog(Window).ShowDialog();
                if (confirmResult.Value == true)
                {
                    Window?.Close();
                }
            }
            else
            {
                Window?.Close();
            }

        }

        private async void LoginCommandHandler()
        {
            await AppManager.Current.Account.LoginAsync(null);
            // Closing goes through the same handler, so a VIP login can still show the confirm
            // dialog first.
            if (AppManager.Current.Account.User.IsVip)
            {
                CloseCommandHandler();
            }
        }
    }
}
