namespace AiHub;

/// <summary>
/// 压缩包（ollama服务、聊天客户端）的安装状态
/// </summary>
public enum ZipInstallState
{
    /// <summary>
    /// 未安装
    /// </summary>
    None,
    /// <summary>
    /// 准备中
    /// </summary>
    Preparing,
    /// <summary>
    /// 下载中
    /// </summary>
    Downloading,
    /// <summary>
    /// 解压中
    /// </summary>
    Extracting,
    /// <summary>
    /// 部署中
    /// </summary>
    Deploying,
    /// <summary>
    /// 取消中
    /// </summary>
    Cancelling,
    /// <summary>
    /// 已安装
    /// </summary>
    Deployed,
    /// <summary>
    /// 运行中
    /// </summary>
    Runing,
    /// <summary>
    /// 错误
    /// </summary>
    Error,
}
