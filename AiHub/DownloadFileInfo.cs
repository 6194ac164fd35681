using System;

namespace AiHub;

/// <summary>
/// 远程文件的信息
/// </summary>
public class DownloadFileInfo
{
    public Uri Uri { get; set; }
    /// <summary>
    /// 文件长度（字节），-1 表示未知
    /// </summary>
    public long Length { get; set; }
    /// <summary>
    /// 服务器是否支持按范围下载（可分片、可续传）
    /// </summary>
    public bool IsResumable { get; set; }
}
