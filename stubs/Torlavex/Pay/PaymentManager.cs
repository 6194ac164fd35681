// Stand-in for the vendor framework's payment service. Billing is not rebuilt: there is no goods
// catalogue or order server here, so nothing is ever paid.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Torlavex.AppBase.Common;
using Torlavex.Models.App;

namespace Torlavex.AppBase.Pay
{
    public class PaymentManager
    {
        public event EventHandler<PayArgs> PayEvent;

        public event EventHandler<PayArgs> AutoQueryQrcodePayStateExpired;

        /// <summary>No goods catalogue here: no goods are found.</summary>
        public Task<GoodsInfo[]> GetGoodsByIdsAsync(string[] goodsIds)
        {
            return Task.FromResult(new GoodsInfo[0]);
        }

        /// <summary>No payment channel is offered. (A sequence, not an array: callers Reverse() it.)</summary>
        public IEnumerable<PayTypeInfo> GetAllPayTypes()
        {
            return Enumerable.Empty<PayTypeInfo>();
        }

        /// <summary>No order server: making an order fails.</summary>
        public Task<QrcodeModel> CreateQrcodeOrderAsync(OrderInfo orderInfo, Window owner)
        {
            return Task.FromException<QrcodeModel>(new InvalidOperationException("No payment service is available."));
        }

        /// <summary>No orders are cached here.</summary>
        public void ClearCachePayOrders()
        {
        }

        /// <summary>
        /// Shows the goods window of the given type with its view model as a dialog, then answers
        /// false: nothing is paid.
        /// </summary>
        public bool OpenCustomGoodsWindow(Type windowType, Func<GoodsWindowVm> createViewModel, Window owner, GoodsWindowSettings settings)
        {
            var window = (Window)Activator.CreateInstance(windowType, true);
            var vm = createViewModel();
            if (settings?.PageSource != null && string.IsNullOrEmpty(vm.Source))
            {
                vm.Source = settings.PageSource;
            }
            window.DataContext = vm;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            vm.Window = window;
            window.ShowDialog();
            return false;
        }
    }

    public class GoodsWindowSettings
    {
        public string PageSource { get; set; }

        /// <summary>Not drawn by the stand-in.</summary>
        public bool IsMaskOverlayVisibleOnOwnerWindow { get; set; }
    }
}
