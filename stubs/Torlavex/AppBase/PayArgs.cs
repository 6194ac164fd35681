// Stand-in for the vendor framework's payment event arguments.
using System;

namespace Torlavex.AppBase.Common
{
    public enum PayState
    {
        Unpaid,
        Success,
    }

    public class PayArgs : EventArgs
    {
        public PayState PayState { get; set; }
    }
}
