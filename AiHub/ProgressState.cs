namespace AiHub;

/// <summary>
/// 进度状态。The other names are the ones the views use for the same states (DownloadState on
/// the home page takes this value as it is).
/// </summary>
public enum ProgressState
{
    /// <summary>
    /// 空闲/未下载
    /// </summary>
    None = 0,
    Idle = None,
    NotDownloaded = None,
    /// <summary>
    /// 下载中
    /// </summary>
    Downloading = 1,
    /// <summary>
    /// 部署中
    /// </summary>
    Deploying = 2,
    Pulling = Deploying,
    /// <summary>
    /// 已完成
    /// </summary>
    Completed = 3,
    Done = Completed,
    Downloaded = Completed,
    /// <summary>
    /// 取消中
    /// </summary>
    Cancelling = 4,
    /// <summary>
    /// 失败
    /// </summary>
    Error = 5,
    Failed = Error,
}
