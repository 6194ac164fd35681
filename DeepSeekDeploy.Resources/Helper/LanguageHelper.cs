namespace DeepSeekDeploy.Resources.Helper
{
    public static class LanguageHelper
    {
        /// <summary>
        /// 主界面弹窗的令牌: the dialog host of the chat window (the same host as "OfficeAiMain").
        /// </summary>
        public const string ShowMainWindowName = "OfficeAiMain";
    }
}
