namespace AiHub;

/// <summary>
/// 下载任务状态
/// </summary>
public enum DownloadTaskState
{
    /// <summary>
    /// 未开始
    /// </summary>
    None,
    /// <summary>
    /// 下载中
    /// </summary>
    Downloading,
    /// <summary>
    /// 已停止（临时文件保留，可续传）
    /// </summary>
    Stopped,
    /// <summary>
    /// 已完成
    /// </summary>
    Completed,
    /// <summary>
    /// 出错（临时文件保留，可续传）
    /// </summary>
    Error,
}
