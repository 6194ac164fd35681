/*
 * Drives a retention window that offers one discounted product and counts down to the end of the
 * day. On load it fetches the goods for the uninstall offer, rewrites the product's original
 * price, name and description, and selects it through the base class. A static render-priority
 * timer refreshes four digit strings about every 41 ms from the time left until 23:59:59 today.
 * Both commands close the window, but only the exit command first sets the GiveupUninstall
 * configuration flag.
 */
using GalaSoft.MvvmLight.Command;
using Modules.Config;
using Modules.Goods;
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using Torlavex.Models.App;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Modules.ViewModels
{
    public class UninstallRetentionVm : GoodsWindowVm
    {
        #region 属性
        /// <summary>
        /// 当前二维码链接
        /// </summary>
        public string QrcodeUrl { get => @"pack://application:,,,/Modules;component/Images/ContactUs/serviceman-wx-qrcode.png"; }
        #endregion

        public UninstallRetentionVm()
        {
            // The timer is static, so every instance of this view model subscribes to the same
            // timer.
            _dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            _dispatcherTimer.Start();

            UninstallCommand = new RelayCommand(Uninstall);
            ExitCommand = new RelayCommand(Exit);
        }

        public RelayCommand UninstallCommand { get; set; }

        public RelayCommand ExitCommand { get; set; }

        private void Uninstall()
        {
            Window?.Close();
        }

        private void Exit()
        {
            // This is the only path that sets the flag before closing; the uninstall command
            // closes without touching it.
            Config.Config.GiveupUninstall = true;
            Window?.Close();
        }

        protected override async Task LoadGoodsAsync()
        {
            // No goods are fetched in the designer.
            if (IsInDesignMode)
            {
                return;
            }

            IsGoodsLoading = true;
            try
            {
                var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(AllGoods.GetUninstallGoods());
                var tmpGoods = goods?.FirstOrDefault();
                // The original price adds both discounts back onto the sale price. For example,
                // Price 99, Coupon 20 and CouponStacking 10.5 give OrgPrice 129.5.
                tmpGoods.OrgPrice = tmpGoods.Price + Coupon + CouponStacking;
                tmpGoods.Name = "永久VIP";
                tmpGoods.Desc1 = "永久尊享";
                SelectGoods(tmpGoods);
            }
            catch
            {
            }
            finally
            {
                // The empty catch swallows any failure while fetching or adjusting the goods, and
                // the loading flag is still cleared here.
                IsGoodsLoading = false;
            }
        }

        private int _coupon = 0;
        public int Coupon
        {
            get => _coupon;
            set => SetValue(ref _coupon, value);
        }


        private decimal _couponStacking = 0;
        public decimal CouponStacking
        {
            get => _couponStacking;
            set => SetValue(ref _couponStacking, value);
        }

        #region 优惠倒计时
        private string _firstNum = "0";
        public string FirstNum
        {
            get { return _firstNum; }
            set { SetValue(ref _firstNum, value); }
        }
        private string _secondNum = "0";
        public string SecondNum
        {
            get { return _secondNum; }
            set { SetValue(ref _secondNum, value); }
        }
        private string _thirdNum = "0";
        public string ThirdNum
        {
            get { return _thirdNum; }
            set { SetValue(ref _thirdNum, value); }
        }

        private string _fourthNum = "0";
        public string FourthNum
        {
            get { return _fourthNum; }
            set { SetValue(ref _fourthNum, value); }
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            CalculateTime();
        }

        private void CalculateTime()
        {
            // The target is 23:59:59 today, so the countdown starts again after each midnight. For
            // example, at 22:30:15.250 the span is 1:29:43.750.
            DateTime dt = DateTime.Today.Add(new TimeSpan(23, 59, 59));
            DateTime now = DateTime.Now;

            var ts = dt - now;

            var day = ts.Days;
            var hour = ts.Hours;
            var minute = ts.Minutes;
            var second = ts.Seconds;
            var ms = ts.Milliseconds;

            // Under two days, whole days are folded into hours and milliseconds get three digits,
            // so the example shows 01, 29, 43 and 750. Otherwise the slots show days, hours,
            // minutes and seconds.
            if (day < 2)
            {
                hour += day * 24;
                FirstNum = string.Format("{0:D2}", hour);
                SecondNum = string.Format("{0:D2}", minute);
                ThirdNum = string.Format("{0:D2}", second);
                FourthNum = string.Format("{0:D3}", ms);
            }
            else
            {
                FirstNum = string.Format("{0:D2}", day);
                SecondNum = string.Format("{0:D2}", hour);
                ThirdNum = string.Format("{0:D2}", minute);
                FourthNum = string.Format("{0:D2}", second);
            }
        }

        /// <summary>
        /// An interval of 41 ms gives roughly 24 updates a second, which is often enough for the
        /// millisecond slot to appear to run.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render)
        { Interval = TimeSpan.FromMilliseconds(41) };
        #endregion
    }
}
