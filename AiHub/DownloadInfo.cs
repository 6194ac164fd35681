namespace AiHub;

/// <summary>
/// 下载进度信息
/// </summary>
public class DownloadInfo
{
    public DownloadTaskState State { get; set; }
    /// <summary>
    /// 下载速度（字节/秒）
    /// </summary>
    public double DownloadSpeed { get; set; }
    public DownloadFileInfo FileInfo { get; set; }
    /// <summary>
    /// A fresh array for each notification, but its items are the live objects that keep being
    /// updated.
    /// </summary>
    public PartialFileInfo[] PartialFileInfos { get; set; }
}
