/*
 * Backs the "B" deployment purchase window. A countdown to 23:59:59 today is redrawn from a timer
 * shared by every instance. Loading the goods sets the original price to the highest permanent
 * normal price plus the coupon, selects the first item and derives the coupon and stacked prices.
 * The view must pass its window through LoadedCommand before closing or a post-login close can
 * act. Closing may first ask for confirmation.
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
    public class SEMBuyVipDeployViewModel : LoadQrcodeBase
    {
        /// <summary>
        /// One static timer serves all instances. It runs at Render priority with a 41 ms interval,
        /// so the digits move roughly 24 times a second.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };

        public bool IsShowConfirm { get; set; } = false;//是否显示关闭VIP确认框
        /// <summary>
        /// The view binds to these four text groups for the countdown digits.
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
            // Example: at 18:05:40.100 the gap to 23:59:59 is 05:54:18.900, which gives 05, 54, 18
            // and 900.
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
                // Adds whole days to the hours so the first group can exceed 23. Milliseconds are
                // padded to three digits, everything else to two.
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
        /// The coupon amount is used both to raise the original price and to discount it. The 59
        /// holds until goods are loaded.
        /// </summary>
        private int _coupon = 188;
        private decimal _couponStacking;
        private decimal _couponPrice;
        private decimal orgPrice = 59;
        public SEMBuyVipDeployViewModel()
        {
            // Removing this instance's handler before adding it keeps it from being attached
            // twice. Start is called only when the shared timer is stopped.
            _dispatcherTimer.Tick -= new EventHandler(_dispatcherTimer_Tick);
            _dispatcherTimer.Tick += new EventHandler(_dispatcherTimer_Tick);
            if (!_dispatcherTimer.IsEnabled)
            {
                _dispatcherTimer.Start();
            }
        }

        public override string WindowName => "部署VIP窗口B";

        protected override async Task LoadGoodsAsync()
        {
            // Returns before any payment lookup when running in a designer.
            if (Torlavex.UI.Mvvm.UIVm.IsInDesignMode) return;
            IsGoodsLoading = true;
            try
            {
                // Example: goods at 69 and 99 give an original price of 287. Selecting the 69 item
                // makes the stacked figure 287 − 69 − 188 = 30, and the coupon price 99.
                this.OrgPrice = await this.GetPermanentVipPrice();
                var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
                var tmpGoods = goods?.FirstOrDefault();
                SelectGoods(tmpGoods);
                // An empty or null goods result makes this throw. The catch leaves the coupon
                // figures as they were.
                CouponStacking = OrgPrice - tmpGoods.Price - Coupon;
                CouponPrice = OrgPrice - Coupon;
            }
            catch { }
            finally
            {
                // The loading flag is cleared on success and on failure.
                IsGoodsLoading = false;
            }
        }

        public int Coupon { get => _coupon; set => SetValue(ref _coupon, value); }

        public decimal CouponStacking { get => _couponStacking; set => SetValue(ref _couponStacking, value); }
        public decimal CouponPrice { get => _couponPrice; set => SetValue(ref _couponPrice, value); }
        public decimal OrgPrice { get => orgPrice; set => SetValue(ref orgPrice, value); }

        private QrcodeModel CurrentQrcodeModel { get; set; }

        /// <summary>
        /// Stores the window handed over by the view; the close and login paths use it.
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
            // Takes the highest-priced item, so the original price tracks the most expensive
            // permanent offer. An empty list throws here.
            var price = goods.Max(g => g.Price) + Coupon;
            return price;
        }

        /// <summary>
        /// Returns the same ids as GetPermanentVipPrice, so selection and pricing use one list.
        /// </summary>
        private string[] GetItemPriceById()
        {
            return AllGoods.GetPermanentNormalGoods();
        }

        private void CloseCommandHandler()
        {
            // With confirmation on, only a true dialog result closes the window.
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

                // If the view never supplied its window, this path does nothing.
                if (Window is not null)
                {
                    Window.Close();
                }
            }
        }

        private async void LoginCommandHandler()
        {
            // Login runs before the VIP check. A VIP result closes through CloseCommandHandler, so
            // confirmation rules still apply.
            await AppManager.Current.Account.LoginAsync(null);
            if (AppManager.Current.Account.User.IsVip)
            {
                CloseCommandHandler();
            }
        }
    }
}
