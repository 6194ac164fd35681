using Modules.Controls;
using Modules.Goods;
using Modules.Tools;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.Common;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Modules.ViewModels
{
    class AgentBuyVipWindowViewModel : LoadQrcodeBase
    {
        #region 定时器
        /// <summary>
        /// The timer is static, so every instance adds its own Tick handler to one shared timer
        /// that is never stopped.
        /// </summary>
        private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };
        #endregion

        #region 属性
        public bool IsShowConfirm { get; set; } = false;
        /// <summary>
        /// Coupon is a fixed 188 deducted from the displayed original price.
        /// </summary>
        private int _coupon = 188;
        private decimal _couponStacking;//减去优惠券和商品价格后的金额
        private decimal _couponPrice;//减去优惠券后的剩余支付金额
        /// <summary>
        /// 59 is only the value shown until loading replaces it.
        /// </summary>
        private decimal orgPrice = 59;

        public AgentBuyVipWindowViewModel()
        {
            _dispatcherTimer.Tick += _dispatcherTimer_Tick;
            _dispatcherTimer.Start();
        }
        public string FirstNum
        {
            get => _firstNum; set => SetValue(ref _firstNum, value);
        }
        public string SecondNum
        {
            get => _secondNum; set => SetValue(ref _secondNum, value);
        }
        public string ThirdNum
        {
            get => _thirdNum; set => SetValue(ref _thirdNum, value);
        }
        public string FourthNum
        {
            get => _fourthNum; set => SetValue(ref _fourthNum, value);
        }
        private string _firstNum = "0";
        private string _secondNum = "0";
        private string _thirdNum = "0";
        private string _fourthNum = "0";
        #endregion

        #region 重写
        public override string WindowName
        {
            get => "部署VIP";
        }
        protected override async Task LoadGoodsAsync()
        {
            if (UIVm.IsInDesignMode) return;
            IsGoodsLoading = true;
            try
            {
                // The original price is the highest permanent goods price plus the coupon, so the
                // coupon deduction brings it back to that price.
                OrgPrice = await GetPermanentVipPrice();
                var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
                var tmpGoods = goods?.FirstOrDefault();
                SelectGoods(tmpGoods);
                // If no goods are returned tmpGoods is null and this throws; the empty catch
                // leaves the previous prices shown.
                CouponStacking = OrgPrice - tmpGoods.Price - Coupon;
                CouponPrice = OrgPrice - Coupon;
            }
            catch { }
            finally
            {
                IsGoodsLoading = false;
            }
        }
        #endregion

        #region 属性
        public int Coupon
        {
            get => _coupon;
            set => SetValue(ref _coupon, value);
        }
        public decimal CouponStacking
        {
            get => _couponStacking;
            set => SetValue(ref _couponStacking, value);
        }
        public decimal CouponPrice
        {
            get => _couponPrice;
            set => SetValue(ref _couponPrice, value);
        }
        public decimal OrgPrice
        {
            get => orgPrice; set => SetValue(ref orgPrice, value);
        }
        #endregion

        #region 当前二维码信息
        private QrcodeModel CurrentQrcodeModel { get; set; }
        #endregion

        #region 命令
        /// <summary>
        /// 窗口加载
        /// </summary>
        public ICommand LoadedCommand => EnsureCommand<Window>(LoadedCommandHandler);
        /// <summary>
        /// 登录命令
        /// </summary>
        public ICommand LoginCommand => EnsureCommand(LoginCommandHandler);
        /// <summary>
        /// 关闭命令
        /// </summary>
        public ICommand CloseCommand => EnsureCommand(CloseCommandHandler);
        private void LoadedCommandHandler(Window window)
        {
            Window = window;
        }
        /// <summary>
        /// 获取部署VIP的价格
        /// </summary>
        private async Task<decimal> GetPermanentVipPrice()
        {
            var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(AllGoods.GetPermanentNormalGoods());
            // Max throws on an empty result, which the caller's empty catch swallows.
            return goods.Max(g => g.Price) + Coupon;
        }
        private string[] GetItemPriceById() => AllGoods.GetPermanentNormalGoods();

        private void CloseCommandHandler()
        {
            if (IsShowConfirm)
            {
                CloseVipConfirmDialog confirm = new CloseVipConfirmDialog(Window);
                var result = confirm.ShowDialog();
                // ShowDialog returns a nullable bool; a null result would throw on this cast.
                if ((bool)result)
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
            await AppManager.Current.Account.LoginAsync();
            // The window closes after login only if the user is now VIP, using the same confirm
            // path as the close button.
            if (AppManager.Current.Account.User.IsVip)
            {
                CloseCommandHandler();
            }
        }
        #endregion
        private void _dispatcherTimer_Tick(object sender, EventArgs e)
        {
            CalculateTime();
        }
        private void CalculateTime()
        {
            // The target is 23:59:59 today, so the countdown resets every day and reads
            // 00:00:00.000 just before midnight.
            DateTime endTime = DateTime.Today.Add(new TimeSpan(23, 59, 59));
            DateTime now = DateTime.Now;
            TimeSpan timeSpan = endTime - now;
            int day = timeSpan.Days;
            int hour = timeSpan.Hours;
            int minutes = timeSpan.Minutes;
            int seconds = timeSpan.Seconds;
            int milliseconds = timeSpan.Milliseconds;
            // The target is always within today, so Days is 0 and the
            // hours/minutes/seconds/milliseconds branch is the one used.
            if (day < 2)
            {
                // Whole days are folded into hours so the first field can exceed 24 without
                // dropping time.
                hour = hour + (day * 24);
                FirstNum = string.Format("{0:D2}", hour);
                SecondNum = string.Format("{0:D2}", minutes);
                ThirdNum = string.Format("{0:D2}", seconds);
                // Milliseconds take three digits; the other fields take two.
                FourthNum = string.Format("{0:D3}", milliseconds);
            }
            else
            {
                FirstNum = string.Format("{0:D2}", day);
                SecondNum = string.Format("{0:D2}", hour);
                ThirdNum = string.Format("{0:D2}", minutes);
                FourthNum = string.Format("{0:D2}", seconds);
            }
        }
    }
}
