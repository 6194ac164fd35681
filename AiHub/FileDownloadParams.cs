namespace AiHub;

/// <summary>
/// 新建下载任务的参数
/// </summary>
public class FileDownloadParams
{
    public string DownloadUrl { get; set; }
    /// <summary>
    /// 保存目录
    /// </summary>
    public string Dir { get; set; }
    /// <summary>
    /// 保存的文件名
    /// </summary>
    public string FileName { get; set; }
}
