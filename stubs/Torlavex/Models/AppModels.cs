// Stand-in for the vendor framework's app, account and goods models (Torlavex.Models.App).
using System.Windows.Media;

namespace Torlavex.Models.App
{
    public enum PublishPlatform
    {
        DeepSeekDeploy,
        MicroCopilot,
        AIDockDeployOfficial_x64,
    }

    public enum AccountType
    {
        /// <summary>Not logged in.</summary>
        None,
        IdeTrial,
        Wechat,
    }

    public class TorlavexUser
    {
        public bool IsVip { get; set; }
        public AccountType AccountType { get; set; }
    }

    public class GoodsInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Desc1 { get; set; }
        public decimal Price { get; set; }
        public decimal OrgPrice { get; set; }
        public string GoodsType { get; set; }
        public int BuyCount { get; set; }
        public string FunctionId { get; set; }
    }

    public enum PayType
    {
        DesktopWx,
        TrialWx,
    }

    public class PayTypeInfo
    {
        public PayType PayType { get; set; }
    }

    public class OrderInfo
    {
        public string GoodsId { get; set; }
        public PayType PayType { get; set; }
        public decimal Price { get; set; }
        public string GoodsType { get; set; }
        public int BuyCount { get; set; }
        public string FunctionId { get; set; }
        public string Source { get; set; }
    }

    /// <summary>A payment QR code made for an order.</summary>
    public class QrcodeModel
    {
        public ImageSource QrcodeImage { get; set; }
    }
}

namespace Torlavex.Models.Agents.BasisApis.GetTorlavexUserInfo
{
    public class TorlavexUserInfo
    {
        public string Id { get; set; }
    }
}
