namespace AiHub;

/// <summary>
/// 模型的部署状态。The other names are the ones the views use for the same states.
/// </summary>
public enum ModelPullState
{
    /// <summary>
    /// 未部署
    /// </summary>
    None = 0,
    NotInstalled = None,
    /// <summary>
    /// 准备中（选中待部署）
    /// </summary>
    Preparing = 1,
    Pending = Preparing,
    /// <summary>
    /// 下载中
    /// </summary>
    Downloading = 2,
    InProgress = Downloading,
    /// <summary>
    /// 部署中
    /// </summary>
    Deploying = 3,
    /// <summary>
    /// 已部署
    /// </summary>
    Deployed = 4,
    Pulled = Deployed,
    Installed = Deployed,
    Completed = Deployed,
    Complete = Deployed,
    /// <summary>
    /// 取消中（已下载的部分保留，下次续传）
    /// </summary>
    Cancelling = 5,
    Paused = Cancelling,
    /// <summary>
    /// 部署失败
    /// </summary>
    Error = 6,
    Failed = Error,
}
