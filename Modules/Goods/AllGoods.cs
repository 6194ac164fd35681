// Stand-in for the program's goods ids (billing data). The billing stand-in has no goods
// catalogue, so these plain ids find no goods and every window stays unpaid.
namespace Modules.Goods
{
    public static class AllGoods
    {
        /// <summary>永久会员</summary>
        public static string[] GetPermanentNormalGoods() => new[] { "permanent_vip" };

        /// <summary>会员挽留窗口（A）的商品</summary>
        public static string[] GetCloseRetentionGoods() => new[] { "close_retention_vip" };

        /// <summary>退出挽留窗口（B）的商品</summary>
        public static string[] GetCloseApplicationGoods() => new[] { "close_application_vip" };

        /// <summary>卸载挽留页的商品</summary>
        public static string[] GetUninstallGoods() => new[] { "uninstall_vip" };
    }
}
