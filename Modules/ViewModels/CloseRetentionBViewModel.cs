/*
 * A purchase-retention view model that runs a five-minute countdown and loads discounted goods
 * prices for display. The constructor fixes the end time, hooks into a shared timer and fills the
 * four digit strings at once; each tick recomputes them from the clock. LoadGoodsAsync derives a
 * reference price from the permanent goods, selects the first close-application item and works out
 * the coupon figures from both. Logging in closes the window with a true dialog result only when
 * the user turns out to be VIP.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Modules.Tools;
using Torlavex.AppBase;
using Torlavex.Models.App;

namespace Modules.ViewModels;
/// <summary>
/// 用户关闭应用之后，弹出界面的static
/// </summary>
public class CloseRetentionBViewModel : LoadQrcodeBase
{
	/// <summary>
	/// Static, so every instance shares one timer; at 41 ms it ticks about 24 times a second, fast
	/// enough to animate the millisecond digits.
	/// </summary>
	private static readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer(DispatcherPriority.Render)
	{
		Interval = TimeSpan.FromMilliseconds(41.0)
	};

	private static readonly TimeSpan _countdownDuration = TimeSpan.FromMinutes(5.0);

	private readonly DateTime _countdownEndTime;

	private string _firstNum = "0";

	private string _secondNum = "0";

	private string _thirdNum = "0";

	private string _fourthNum = "0";


	private int _coupon = 188;

	private decimal _couponStacking;

	private decimal _couponPrice;

	private decimal orgPrice = 59m;

	public string FirstNum
	{
		get
		{
			return _firstNum;
		}
		set
		{
			SetValue(ref _firstNum, value, "FirstNum");
		}
	}

	public string SecondNum
	{
		get
		{
			return _secondNum;
		}
		set
		{
			SetValue(ref _secondNum, value, "SecondNum");
		}
	}

	public string ThirdNum
	{
		get
		{
			return _thirdNum;
		}
		set
		{
			SetValue(ref _thirdNum, value, "ThirdNum");
		}
	}

	public string FourthNum
	{
		get
		{
			return _fourthNum;
		}
		set
		{
			SetValue(ref _fourthNum, value, "FourthNum");
		}
	}

	public CloseRetentionBViewModel()
	{
		// The end time is fixed once here; calling CalculateTime right away fills the digits
		// before the first tick arrives.
		_countdownEndTime = DateTime.Now.Add(_countdownDuration);
		_dispatcherTimer.Tick += _dispatcherTimer_Tick;
		_dispatcherTimer.Start();
		CalculateTime();
	}

	public override string WindowName => "挽留窗口B";

	protected override async Task LoadGoodsAsync()
	{
		if (IsInDesignMode)
		{
			return;
		}
		base.IsGoodsLoading = true;


		try
		{
			// OrgPrice must be set first because both coupon figures below subtract from it.
			OrgPrice = await GetPermanentVipPrice();
			GoodsInfo[] goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(GetItemPriceById());
			GoodsInfo tmpGoods = goods?.FirstOrDefault();
			SelectGoods(tmpGoods);
			// Example: highest permanent price 59 and Coupon 188 give OrgPrice 247; an item priced
			// 40 gives CouponStacking 19, and CouponPrice 59 is just that highest price.
			CouponStacking = OrgPrice - tmpGoods.Price - Coupon;
			CouponPrice = OrgPrice - Coupon;


		}
		catch
		{

		}
		finally
		{
			// Runs even when the empty catch swallows an exception, and any prices set before the
			// failure are kept.
			base.IsGoodsLoading = false;
		}

	}

	public int Coupon
	{
		get
		{
			return _coupon;
		}
		set
		{
			SetValue(ref _coupon, value, "Coupon");
		}
	}
	public decimal CouponStacking
	{
		get
		{
			return _couponStacking;
		}
		set
		{
			SetValue(ref _couponStacking, value, "CouponStacking");
		}
	}

	public decimal CouponPrice
	{
		get
		{
			return _couponPrice;
		}
		set
		{
			SetValue(ref _couponPrice, value, "CouponPrice");
		}
	}

	public decimal OrgPrice
	{
		get
		{
			return orgPrice;
		}
		set
		{
			SetValue(ref orgPrice, value, "OrgPrice");
		}
	}

	private QrcodeModel CurrentQrcodeModel { get; set; }

	public ICommand LoadedCommand => EnsureCommand<Window>(LoadedCommandHandler, null, "LoadedCommand");

	public ICommand LoginCommand => EnsureCommand(LoginCommandHandler, null, "LoginCommand");

	public ICommand CloseCommand => EnsureCommand(CloseCommandHandler, null, "CloseCommand");

	private void LoadedCommandHandler(Window window)
	{
		base.Window = window;

	}


	private async Task<decimal> GetPermanentVipPrice()
	{
		var goods = await AppManager.Current.Payment.GetGoodsByIdsAsync(
	Goods.AllGoods.GetPermanentNormalGoods());
		// Adds Coupon so that the later subtraction of Coupon gives back the highest permanent
		// price.
		return goods.Max(g => g.Price) + Coupon;
	}
	private string[] GetItemPriceById()
	{

		return Goods.AllGoods.GetCloseApplicationGoods();

	}

	private void _dispatcherTimer_Tick(object sender, EventArgs e)
	{
		CalculateTime();
	}

	private void CalculateTime()
	{
		TimeSpan remaining = _countdownEndTime - DateTime.Now;
		// Once the end time passes, the display stops at all zeros instead of showing negative
		// parts.
		if (remaining <= TimeSpan.Zero)
		{
			remaining = TimeSpan.Zero;

		}
		// TotalHours is truncated by the cast; 4 min 59.5 s remaining shows as 00, 04, 59, 500.
		int hours = (int)remaining.TotalHours;
		int minutes = remaining.Minutes;
		int seconds = remaining.Seconds;
		int milliseconds = remaining.Milliseconds;
		FirstNum = $"{hours:D2}";
		SecondNum = $"{minutes:D2}";
		ThirdNum = $"{seconds:D2}";
		FourthNum = $"{milliseconds:D3}";
	}
	private void CloseCommandHandler()
	{
		if (base.Window != null)
		{
			base.Window.Close();
		}
	}


	private async void LoginCommandHandler()
	{
		await AppManager.Current.Account.LoginAsync(null);
		// A non-VIP user after login leaves the window open.
		if (AppManager.Current.Account.User.IsVip)
		{
			base.Window.DialogResult = true;
			CloseCommandHandler();
		}


	}
}
