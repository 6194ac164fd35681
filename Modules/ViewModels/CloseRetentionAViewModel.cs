/*
 * Drives a retention window that counts down five minutes from its own creation and shows coupon
 * pricing for the retention goods. A static dispatcher timer refreshes the four countdown strings,
 * and the constructor also fills them at once. LoadGoodsAsync takes OrgPrice from the permanent
 * goods but selects the first goods from a separate retention list, then derives CouponPrice and
 * CouponStacking from the two. A login that grants VIP sets a true dialog result before the window
 * closes.
 */
using Modules.Goods;
using Modules.Helpers;
using Modules.Models;
using Modules.Tools;

using Torlavex.AppBase;
using Torlavex.Models.App;
using Torlavex.UI.Mvvm;

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Modules.ViewModels;

public class CloseRetentionAViewModel : LoadQrcodeBase
{
    /// <summary>
    /// 小时
    /// </summary>
    private string _firstNum = "0";

    /// <summary>
    /// 分钟
    /// </summary>
    private string _secondNum = "0";

    /// <summary>
    /// 秒钟
    /// </summary>
    private string _thirdNum = "0";

    /// <summary>
    /// 毫秒
    /// </summary>
    private string _fourthNum = "0";

    /// <summary>
    /// All four display strings are set together by CalculateTime as hours, minutes, seconds and
    /// three-digit milliseconds.
    /// </summary>
    public string FirstNum
    {
        get => _firstNum;
        set => SetValue(ref _firstNum, value);
    }

    public string SecondNum
    {
        get => _secondNum;
        set => SetValue(ref _secondNum, value);
    }

    public string ThirdNum
    {
        get => _thirdNum;
        set => SetValue(ref _thirdNum, value);
    }

    public string FourthNum
    {
        get => _fourthNum;
        set => SetValue(ref _fourthNum, value);
    }
    #region 倒计时

    /// <summary>
    /// The timer is static and shared, and ticks about 24 times a second.
    /// </summary>
    private static readonly DispatcherTimer _dispatcherTimer = new(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };
    /// <summary>
    /// Fixed when the instance is built, so every window gets its own five-minute deadline.
    /// </summary>
    private readonly DateTime _countdownEndTime;  // 记录倒计时结束时间
    private static readonly TimeSpan _countdownDuration = TimeSpan.FromMinutes(5); // 5分钟倒计时

    #endregion

    #region 优惠券

    private int _coupon = 188;

    private decimal _couponStacking;

    private decimal _couponPrice;

    #endregion

    private decimal orgPrice = 59m;

    public CloseRetentionAViewModel()
    {
        // The deadline is set before the timer starts, so the first tick already has a deadline to
        // compare against.
        _countdownEndTime = DateTime.Now.Add(_countdownDuration);  // 计算5分钟后的结束时间
        _dispatcherTimer.Tick += new EventHandler(_dispatcherTimer_Tick);
        _dispatcherTimer.Start();
        // Without this call, the strings would show "0" until the first timer tick.
        CalculateTime(); // 初始化时立即显示正确时间
    }

    public override string WindowName => "挽留窗口A";

    protected override async Task LoadGoodsAsync()
    {
        if (UIVm.IsInDesignMode)
        {
            return;
        }
        IsGoodsLoading = true;
        try
        {
            // OrgPrice comes from the permanent goods, while the goods that is selected comes from
            // the retention list. For example, with a permanent maximum of 129, Coupon 188 and a
            // retention goods at 69, the values are OrgPrice 317, CouponPrice 129 and
            // CouponStacking 60.
            OrgPrice = await GetPermanentVipPrice();
            GoodsInfo[] goodss = await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
            GoodsInfo? tmpGoods = goodss?.FirstOrDefault();
            SelectGoods(tmpGoods);
            CouponStacking = OrgPrice - tmpGoods.Price - Coupon;
            CouponPrice = OrgPrice - Coupon;
        }
        catch
        {
        }
        finally
        {
            // Clears the loading flag whether the fetch succeeded or an exception was swallowed.
            IsGoodsLoading = false;
        }
    }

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
        get => orgPrice;
        set => SetValue(ref orgPrice, value);
    }

    private QrcodeModel CurrentQrcodeModel { get; set; }

    public ICommand LoadedCommand => EnsureCommand<Window>(LoadedCommandHandler);
    public ICommand LoginCommand => EnsureCommand(LoginCommandHandler);
    public ICommand CloseCommand => EnsureCommand(CloseCommandHandler);

    private void LoadedCommandHandler(Window window)
    {
        // Keeps the window that the close and login commands act on.
        this.Window = window;
    }

    private async Task<decimal> GetPermanentVipPrice()
    {
        var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(AllGoods.GetPermanentNormalGoods());
        // The highest permanent price plus Coupon becomes the list price shown against the
        // retention offer.
        return goods.Max(g => g.Price) + Coupon;
    }

    private string[] GetItemPriceById()
    {
        // Unlike GetPermanentVipPrice, this returns the retention goods ids, so the selected goods
        // can differ from the one that priced OrgPrice.
        return AllGoods.GetCloseRetentionGoods();
    }

    private void _dispatcherTimer_Tick(object sender, EventArgs e)
    {
        CalculateTime();
    }

    private void CalculateTime()
    {
        // 每次计算剩余时间
        TimeSpan remainingTime = _countdownEndTime - DateTime.Now;

        // 倒计时结束后，避免显示负数
        if (remainingTime <= TimeSpan.Zero)
        {
            // Clamping keeps the display at 00:00:00.000 once the deadline passes.
            remainingTime = TimeSpan.Zero;
        }

        // 获取剩余的小时、分钟、秒钟和毫秒
        int remainingHours = (int)remainingTime.TotalHours;
        // Whole hours come from TotalHours, which is 0 throughout a five-minute countdown. For
        // example, 4:12.345 remaining shows as 00, 04, 12 and 345.
        int remainingMinutes = remainingTime.Minutes;
        int remainingSeconds = remainingTime.Seconds;
        int remainingMilliseconds = remainingTime.Milliseconds;

        // 格式化并显示倒计时
        FirstNum = string.Format("{0:D2}", remainingHours);
        SecondNum = string.Format("{0:D2}", remainingMinutes);
        ThirdNum = string.Format("{0:D2}", remainingSeconds);
        FourthNum = string.Format("{0:D3}", remainingMilliseconds);
    }

    private void CloseCommandHandler()
    {
        if (Window != null)
        {
            Window.Close();
        }
    }

    private async void LoginCommandHandler()
    {
        await AppManager.Current.Account.LoginAsync();
        if (AppManager.Current.Account.User.IsVip)
        {
            // WPF accepts DialogResult only on a window shown with ShowDialog, and setting it
            // hands true back to that caller.
            Window.DialogResult = true;

            CloseCommandHandler();
        }
    }
}
