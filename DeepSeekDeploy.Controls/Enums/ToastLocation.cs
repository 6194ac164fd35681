namespace DeepSeekDeploy.Controls.Enums
{
    /// <summary>
    /// 提示框显示位置
    /// </summary>
    public enum ToastLocation
    {
        /// <summary>
        /// 所属窗口中间（没有所属窗口时为屏幕工作区中间）
        /// </summary>
        OwnerCenter
    }
}
