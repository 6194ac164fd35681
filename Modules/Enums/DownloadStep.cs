namespace Modules.Enums
{
    /// <summary>
    /// 下载进度窗口当前的阶段
    /// </summary>
    public enum DownloadStep
    {
        None,
        /// <summary>下载</summary>
        Download,
        /// <summary>部署</summary>
        Deploy,
    }
}
