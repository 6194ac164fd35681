/*
 * Backs a purchase window for the retrieval feature. A shared timer repaints a countdown to
 * 23:59:59 today, and loading the goods fills in the original, coupon and stacked prices shown
 * beside the payment code. Prices come from the permanent normal goods list: the highest price
 * plus the coupon becomes the original price, and the first item is selected for payment. Closing
 * can go through a confirmation dialog, and a login that results in a VIP account closes the
 * window by the same path.
 */
using Common.Ai;
using GalaSoft.MvvmLight.Messaging;
using Torlavex.AppBase;
using Torlavex.Common;
using Torlavex.Models.App;
using Modules.Controls;
using Modules.Goods;
using Modules.Models;
using Modules.Tools;
using Torlavex.Analysis;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Windows.Threading;

namespace Modules.ViewModels
{
    internal class RagBuyVipWindowViewModel : LoadQrcodeBase
    {
        /// <summary>
        /// Static, so every instance shares one timer on the UI dispatcher. With Render priority
        /// and a 41 ms interval, it repaints the countdown about 24 times a second.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };

        public bool IsShowConfirm { get; set; } = false;//是否显示关闭VIP确认框
        /// <summary>
        /// These four text groups hold the countdown digits that the view binds to.
        /// </summary>
        public string FirstNum { get => _firstNum; set => SetValue(ref _firstNum, value); }
        public string SecondNum { get => _secondNum; set => SetValue(ref _secondNum, value); }
        public string ThirdNum { get => _thirdNum; set => SetValue(ref _thirdNum, value); }
        public string FourthNum { get => _fourthNum; set => SetValue(ref _fourthNum, value); }
        private string _firstNum = "0";
        private string _secondNum = "0";
        private string _thirdNum = "0";
        private string _fourthNum = "0";
        private void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            CalculateTime();
        }

        private void CalculateTime()
        {
            // Example: at 21:30:15.250 the gap is 02:29:43.750 and Days is 0, so the fields become
            // 02, 29, 43 and 750.
            DateTime now = DateTime.Now;
            DateTime targetToday = DateTime.Today.AddHours(23).AddMinutes(59).AddSeconds(59); // 今天23:59:59

            TimeSpan diffToday = targetToday - now;
            int dayInterval = diffToday.Days;
            int hourInterval = diffToday.Hours;
            int minuteInterval = diffToday.Minutes;
            int secondInterval = diffToday.Seconds;
            int millisecondInterval = diffToday.Milliseconds;
            if (dayInterval < 2)
            {
                // Whole days are folded into the hour figure, so it can pass 23. D2 pads to at
                // least two digits, and D3 pads milliseconds to three.
                hourInterval += dayInterval * 24;
                FirstNum = string.Format("{0:D2}", hourInterval);
                SecondNum = string.Format("{0:D2}", minuteInterval);
                ThirdNum = string.Format("{0:D2}", secondInterval);
                FourthNum = string.Format("{0:D3}", millisecondInterval);
            }
            else
            {
                FirstNum = string.Format("{0:D2}", dayInterval);
                SecondNum = string.Format("{0:D2}", hourInterval);
                ThirdNum = string.Format("{0:D2}", minuteInterval);
                FourthNum = string.Format("{0:D2}", secondInterval);
            }
        }
        /// <summary>
        /// The coupon is added to the highest price and later subtracted again. The 59 shows until
        /// loading replaces it.
        /// </summary>
        private int _coupon = 188;
        private decimal _couponStacking;
        private decimal _couponPrice;
        private decimal orgPrice = 59;
        public RagBuyVipWindowViewModel()
        {
            // Each instance attaches its own handler to the shared timer and starts it.
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
            _dispatcherTimer.Start();
        }
        public override string WindowName => "Rag部署VIP";
        protected override async Task LoadGoodsAsync()
        {
            // Skips the payment lookups when the view is loaded in a designer.
            if (Torlavex.UI.Mvvm.UIVm.IsInDesignMode) return;
            IsGoodsLoading = true;
            try
            {
                // Example: goods priced 99 and 129 give an original price of 129 + 188 = 317. With
                // the 99 item selected, the stacked saving is 317 − 99 − 188 = 30, and the coupon
                // price is 317 − 188 = 129.
                this.OrgPrice = await this.GetPermanentVipPrice();
                var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
                var tmpGoods = goods?.FirstOrDefault();
                SelectGoods(tmpGoods);
                // If no goods come back, reading Price throws. The empty catch then leaves both
                // coupon figures unchanged.
                CouponStacking = OrgPrice - tmpGoods.Price - Coupon;
                CouponPrice = OrgPrice - Coupon;
            }
            catch { }
            finally
            {
                // Clears the loading flag whether the lookup succeeded or threw.
                IsGoodsLoading = false;
            }
        }

        public int Coupon { get => _coupon; set => SetValue(ref _coupon, value); }

        public decimal CouponStacking { get => _couponStacking; set => SetValue(ref _couponStacking, value); }
        public decimal CouponPrice { get => _couponPrice; set => SetValue(ref _couponPrice, value); }
        public decimal OrgPrice { get => orgPrice; set => SetValue(ref orgPrice, value); }

        private QrcodeModel CurrentQrcodeModel { get; set; }

        /// <summary>
        /// The view passes its window through this command, and CloseCommand needs that window to
        /// close anything.
        /// </summary>
        public ICommand LoadedCommand => EnsureCommand<Window>(LoadedCommandHandler);
        public ICommand LoginCommand => EnsureCommand(LoginCommandHandler);
        public ICommand CloseCommand => EnsureCommand(CloseCommandHandler);

        private void LoadedCommandHandler(Window window)
        {
            this.Window = window;
        }
        private async Task<decimal> GetPermanentVipPrice()
        {
            var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(AllGoods.GetPermanentNormalGoods());
            // Max throws on an empty list, and that exception ends in LoadGoodsAsync's catch.
            var price = goods.Max(g => g.Price) + Coupon;
            return price;
        }

        /// <summary>
        /// Returns the same ids as the price lookup, so the selected item comes from the same list
        /// that sets the original price.
        /// </summary>
        private string[] GetItemPriceById()
        {
            return AllGoods.GetPermanentNormalGoods();
        }

        private void CloseCommandHandler()
        {
            // When confirmation is on, the window closes only if the dialog returns true.
            if (IsShowConfirm)
            {
                var result = new CloseVipConfirmDialog(Window).ShowDialog();

                if ((bool)result)
                {
                    if (Window is not null)
                    {
                        Window.Close();
                    }
                }
            }
            else
            {

                // Before LoadedCommand has run, Window is null and closing does nothing.
                if (Window is not null)
                {
                    Window.Close();
                }
            }
        }

        /// <summary>
        /// Async void command. After login, a VIP account goes through the normal close path, which
        /// may still show the confirmation dialog.
        /// </summary>
        private async void LoginCommandHandler()
        {
            await AppManager.Current.Account.LoginAsync(null);
            if (AppManager.Current.Account.User.IsVip)
            {
                CloseCommandHandler();
            }
        }
    }
}
