using System;
using System.Threading.Tasks;

namespace AiHub;

/// <summary>
/// 一个文件的下载任务
/// </summary>
public interface IDownloadTask : IDisposable
{
    /// <summary>
    /// 调用方附带的数据
    /// </summary>
    object Tag { get; set; }
    DownloadTaskState State { get; }
    /// <summary>
    /// 下载中定时通知一次，结束（完成、停止、出错）时再通知一次
    /// </summary>
    event EventHandler<DownloadInfoNotifyEventArgs> DownloadInfoNotify;
    /// <summary>
    /// 下载到结束；不抛出异常，结果见State
    /// </summary>
    Task StartAsync();
    /// <summary>
    /// 停止下载，已下载的部分保留在临时文件中
    /// </summary>
    void Stop();
}
