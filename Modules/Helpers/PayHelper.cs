using Modules.Views;
using Torlavex.AppBase;
using Torlavex.AppBase.Common;
using Torlavex.AppBase.Pay;
using System;
using System.Windows;

using DeepSeekDeploy.Analysis;
using Modules.ViewModels;
using Torlavex.Models.App;
using ToastHelper = HandyControl.Controls.Toast;

namespace Modules.Helpers
{
    public class PayHelper
    {
        /// <summary>
        /// 打开VIP窗口
        /// </summary>
        /// <param name="source">来源</param>
        public static bool ShowVipView(string source = "", bool isShowConfirm = false)
        {
            try
            {
                // The page-open report is sent before the window is tried, so it is counted even
                // when no window opens.
                AnalysisReportHelper.Report_OpenVipPage(source);
                bool res = AppManager.Current.Payment.OpenCustomGoodsWindow(typeof(SEMBuyVipDeployWindow), () => new SEMBuyVipDeployViewModel() { Source = source, IsShowConfirm = isShowConfirm }, Application.Current.MainWindow, new GoodsWindowSettings() { PageSource = source, IsMaskOverlayVisibleOnOwnerWindow = true });

                // The VIP check runs after the window attempt, so a purchase made in it stops the
                // retention offer.
                if (!res && !AppManager.Current.Account.User.IsVip)
                {
                    res = OpenCloseRetentionWindow();
                }
                return res;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 打开RagVIP窗口
        /// </summary>
        /// <param name="source">来源</param>
        public static bool ShowRagVipView(string source = "")
        {
            try
            {
                AnalysisReportHelper.Report_OpenVipPage(source);
                bool res = AppManager.Current.Payment.OpenCustomGoodsWindow(typeof(RagBuyVipWindow), () => new RagBuyVipWindowViewModel() { Source = source, IsShowConfirm = false }, Application.Current.MainWindow, new GoodsWindowSettings() { PageSource = source, IsMaskOverlayVisibleOnOwnerWindow = true });

                if (!res && !AppManager.Current.Account.User.IsVip)
                {
                    res = OpenCloseRetentionWindow();
                }
                return res;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// 打开AgentVIP窗口
        /// </summary>
        /// <param name="source">来源</param>
        public static bool ShowAgentVipView(string source = "")
        {
            try
            {
                AnalysisReportHelper.Report_OpenVipPage(source);
                bool res = AppManager.Current.Payment.OpenCustomGoodsWindow(typeof(AgentBuyVipWindow), () => new AgentBuyVipWindowViewModel() { Source = source, IsShowConfirm = false }, Application.Current.MainWindow, new GoodsWindowSettings() { PageSource = source, IsMaskOverlayVisibleOnOwnerWindow = true });

                if (!res && !AppManager.Current.Account.User.IsVip)
                {
                    res = OpenCloseRetentionWindow();
                }
                return res;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// 弹出会员挽留窗口
        /// </summary>
        /// <returns></returns>
        public static bool OpenCloseRetentionWindow()
        {
            return AppManager.Current.Payment.OpenCustomGoodsWindow(typeof(CloseRetentionAWindow), () => new CloseRetentionAViewModel() { Source = "Retention" }, Application.Current.MainWindow, new GoodsWindowSettings() { PageSource = "Retention", IsMaskOverlayVisibleOnOwnerWindow = true });
        }
        /// <summary>
        /// 弹出会员挽留窗口
        /// </summary>
        /// <returns></returns>
        public static bool OpenExitCloseRetentionWindow()
        {
            return AppManager.Current.Payment.OpenCustomGoodsWindow(typeof(CloseRetentionBWindow), () => new CloseRetentionBViewModel() { Source = "ExitRetention" }, Application.Current.MainWindow, new GoodsWindowSettings() { PageSource = "ExitRetention", IsMaskOverlayVisibleOnOwnerWindow = true });
        }
    }
}
