/*
 * Drives a VIP purchase window that shows two things: a countdown to the end of the current day
 * and prices for the permanent VIP goods. A static dispatcher timer refreshes four display
 * strings, and LoadGoodsAsync asks the payment service for the goods, selects the first one and
 * derives the list, coupon and stacked-discount prices from it. LoadedCommand must run with the
 * hosting window; that window is what CloseCommand closes and what detaches the timer handler.
 * Closing while still not VIP opens the retention window, while a login that grants VIP closes
 * through the same path.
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

public class BuyVipDeployAViewModel : LoadQrcodeBase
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
    /// The four display strings are written only by CalculateTime, and what each one holds depends
    /// on which branch of CalculateTime ran.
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

    /// <summary>
    /// Coupon amount that is added onto the highest goods price to form OrgPrice and then
    /// subtracted again for CouponPrice and CouponStacking.
    /// </summary>
    private int _coupon = 188;

    /// <summary>
    /// List price shown until LoadGoodsAsync replaces it with the fetched maximum plus Coupon.
    /// </summary>
    private decimal orgPrice = 59m;

    /// <summary>
    /// The timer is static and shared by every instance; each view model's Tick handler is removed
    /// when its window closes.
    /// </summary>
    private static readonly DispatcherTimer _dispatcherTimer = new(DispatcherPriority.Render) { Interval = TimeSpan.FromMilliseconds(41) };

    private decimal _couponStacking;

    private decimal _couponPrice;

    private void _dispatcherTimer_Tick(object sender, EventArgs e)
    {
        CalculateTime();
    }

    private void CalculateTime()
    {
        // Counts down to 23:59:59 of the current day. Because that end lies within today, Days is
        // 0 and the first branch runs. For example, at 22:30:15.250 the span is 1:29:43.750, which
        // gives 01, 29, 43 and 750.
        DateTime endTime = DateTime.Today.Add(new TimeSpan(23, 59, 59));
        DateTime now = DateTime.Now;
        TimeSpan timeSpan = endTime - now;
        int days = timeSpan.Days;
        int hours = timeSpan.Hours;
        int minutes = timeSpan.Minutes;
        int seconds = timeSpan.Seconds;
        int milliseconds = timeSpan.Milliseconds;
        if (days < 2)
        {
            hours += days * 24;
            FirstNum = string.Format("{0:D2}", hours);
            SecondNum = string.Format("{0:D2}", minutes);
            ThirdNum = string.Format("{0:D2}", seconds);
            FourthNum = string.Format("{0:D3}", milliseconds);
        }
        else
        {
            FirstNum = string.Format("{0:D2}", days);
            SecondNum = string.Format("{0:D2}", hours);
            ThirdNum = string.Format("{0:D2}", minutes);
            FourthNum = string.Format("{0:D2}", seconds);
        }
    }

    /// <summary>
    /// Every instance's handler runs on the one static timer, at 41 ms, or about 24 updates a
    /// second.
    /// </summary>
    public BuyVipDeployAViewModel()
    {
        _dispatcherTimer.Tick += new EventHandler(_dispatcherTimer_Tick);
        _dispatcherTimer.Start();
    }

    public override string WindowName => "部署VIP窗口A";

    protected override async Task LoadGoodsAsync()
    {
        // Design mode returns before any payment call, so the designer keeps the default strings
        // and prices.
        if (UIVm.IsInDesignMode)
        {
            return;
        }
        IsGoodsLoading = true;
        try
        {
            // Worked example: if the highest price is 129 and Coupon is 188, OrgPrice is 317 and
            // CouponPrice is 129. If the first goods costs 99, CouponStacking is 317 - 99 - 188 =
            // 30.
            OrgPrice = await GetPermanentVipPrice();
            // GetItemPriceById returns the same ids that GetPermanentNormalGoods returns, so the
            // selected goods comes from the same list the maximum was taken from.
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
            // Reset in finally so the loading state clears whether the fetch succeeds or an
            // exception is swallowed.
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
        // Stores the window that CloseCommandHandler closes, and removes this instance's Tick
        // handler from the static timer once that window is closed.
        this.Window = window;
        window.Closed += (s, e) => _dispatcherTimer.Tick -= _dispatcherTimer_Tick;
    }

    private async Task<decimal> GetPermanentVipPrice()
    {
        var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(AllGoods.GetPermanentNormalGoods());
        // Max throws on an empty result; that exception reaches the catch in LoadGoodsAsync.
        return goods.Max(g => g.Price) + Coupon;
    }

    private string[] GetItemPriceById()
    {
        return AllGoods.GetPermanentNormalGoods();
    }

    private void CloseCommandHandler()
    {
        if (Window != null)
        {
            Window.Close();
        }
        // The VIP check runs after the window is closed, so a user who has just become VIP through
        // login leaves without seeing the retention window.
        if (!AppManager.Current.Account.User.IsVip)
        {
            PayHelper.OpenCloseRetentionWindow();
        }
    }

    private async void LoginCommandHandler()
    {
        // After login, a user who now has VIP is sent through CloseCommandHandler; otherwise the
        // window stays open.
        await AppManager.Current.Account.LoginAsync();
        if (AppManager.Current.Account.User.IsVip)
        {
            CloseCommandHandler();
        }
    }
}
