namespace AiHub;

/// <summary>
/// 下载地址的类型
/// </summary>
public enum DownloadSourceUrlType
{
    /// <summary>
    /// 普通地址：Url即下载地址
    /// </summary>
    Common,
    /// <summary>
    /// 腾讯云存储：Url是桶内的文件路径，下载前换取签名地址
    /// </summary>
    TencentOss,
}
