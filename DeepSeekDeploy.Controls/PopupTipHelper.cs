/*
 * Shows the same tip content in two ways. One is an in-window HandyControl dialog, hosted by the
 * container registered under a token and awaited asynchronously. The other is a separate modal
 * PopupTipWindow that blocks until it is closed. The Confirm variants keep the view model's
 * default confirm flag, while the Cancel variants set IsShowConfirm to false. All four methods
 * return a bool taken from the dialog's result.
 */
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Controls.Models.Other;
using DeepSeekDeploy.Controls.Views;
using DeepSeekDeploy.Controls.Views.Other;
using DeepSeekDeployModels.Helper;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using System.Threading.Tasks;

namespace DeepSeekDeploy.Controls
{
    /// <summary>
    /// 提示框帮助类
    /// </summary>
    public class PopupTipHelper : Singleton<PopupTipHelper>
    {
        /// <summary>
        /// 显示确认框
        /// </summary>
        /// <param name="token"></param>
        /// <param name="showText"></param>
        public async Task<bool> ShowConfirm(string token = "OfficeAiMain", string showText = "")
        {
            // Initialize fills the view model before the result is awaited, and the token selects
            // which dialog container hosts the view; it defaults to "OfficeAiMain".
            return await Dialog.Show<PopupTipView>(token)
               .Initialize<PopupTipViewModel>(s =>
               {
                   s.ShowText = showText;
               })
               .GetResultAsync<bool>();
        }

        /// <summary>
        /// 显示取消框
        /// </summary>
        /// <param name="token"></param>
        /// <param name="showText"></param>
        /// <param name="confirmContent"></param>
        public async Task<bool> ShowCancel(string token = "OfficeAiMain", string showText = "", string confirmContent = "")
        {
            return await Dialog.Show<PopupTipView>(token)
               .Initialize<PopupTipViewModel>(s =>
               {
                   s.IsShowConfirm = false;
                   s.ShowText = showText;
                   s.ConfirmContent = confirmContent;
               })
               .GetResultAsync<bool>();
        }



        /// <summary>
        /// 显示悬浮框 os(为true 的话需要确认),返回当前值
        /// </summary>
        /// <param name="showText"></param>
        public bool ShowWindowConfirm(string showText = "")
        {
            var window = new PopupTipWindow(new PopupTipWindowModel()
            {
                ShowText = showText,
            });

            // A null dialog result is mapped to false, so the caller always gets a definite
            // answer.
            return window.ShowDialog() ?? false;
        }

        /// <summary>
        /// 显示悬浮框 os(为true 的话需要取消)
        /// 返回当前值 true为确认、false为取消
        /// </summary>
        /// <param name="showText"></param>
        public bool ShowWindowCancel(string showText = "")
        {
            var window = new PopupTipWindow(new PopupTipWindowModel()
            {
                IsShowConfirm = false,
                ShowText = showText,
            });

            return window.ShowDialog() ?? false;
        }
    }
}
