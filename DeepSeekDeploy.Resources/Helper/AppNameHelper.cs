namespace DeepSeekDeploy.Resources.Helper
{
    /// <summary>
    /// Names here are matched by WindowHelper.TryGetWindowByName, so each must equal its window's
    /// Name.
    /// </summary>
    public static class AppNameHelper
    {
        /// <summary>
        /// 聊天主窗口的 Name
        /// </summary>
        public const string OfficeAiMainViewName = "officeAiMainView";
    }
}
