using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace AiHub;

/// <summary>
/// 文件下载器：把支持范围请求的文件分成几个片段同时下载，进度记在临时文件中，停止后可续传，
/// 完成后把临时文件改名为目标文件。
/// </summary>
public class FileDownloader
{
    private readonly HttpClient r_httpClient;
    private readonly List<DownloadTask> r_tasks = [];

    /// <summary>
    /// 每个片段至少的长度
    /// </summary>
    internal long MinPartLength { get; set; } = 1024 * 1024;
    /// <summary>
    /// 最多的片段数
    /// </summary>
    internal int MaxPartCount { get; set; } = 4;

    /// <summary>
    /// 临时文件的扩展名（目标文件名 + 此扩展名）
    /// </summary>
    public string DownloadTempFileExt { get; } = ".download";

    public FileDownloader(HttpClient httpClient)
    {
        r_httpClient = httpClient;
    }

    /// <summary>
    /// 获取目标文件的临时文件；没有可续传的临时文件时返回null
    /// </summary>
    public Task<DownloadTempFile> GetDownloadTempFileAsync(string filePath)
    {
        // Runs on the thread pool. The path read is the target plus DownloadTempFileExt.
        return Task.Run(() => DownloadTempFile.Read(filePath + DownloadTempFileExt));
    }

    /// <summary>
    /// 按临时文件的记录续传
    /// </summary>
    public async Task<IDownloadTask> CreateDownloadTaskAsync(string filePath)
    {
        // Only a valid resumable record can be resumed. A missing or broken one throws
        // FileNotFoundException.
        var tempFile = await GetDownloadTempFileAsync(filePath)
            ?? throw new FileNotFoundException("No resumable download for the file.", filePath + DownloadTempFileExt);
        // Resumed tasks get no cancellation token, so they end only through Stop or CancelAll.
        return Add(new DownloadTask(this, r_httpClient, tempFile, filePath, false, CancellationToken.None));
    }

    /// <summary>
    /// 新建下载（覆盖同名的临时文件）
    /// </summary>
    public async Task<IDownloadTask> CreateDownloadTaskAsync(FileDownloadParams @params, CancellationToken cancellationToken = default)
    {
        var fileInfo = await GetFileInfoAsync(@params.DownloadUrl, cancellationToken);
        var tempFile = new DownloadTempFile { FileInfo = fileInfo };
        if (fileInfo.IsResumable)
        {
            // Between 1 and MaxPartCount pieces of at least MinPartLength each. Example: 10 MiB
            // gives min(4, 10) = 4 pieces, 2.5 MiB gives 2, and under 1 MiB gives 1.
            long count = Math.Max(1, Math.Min(MaxPartCount, fileInfo.Length / MinPartLength));
            long partLength = fileInfo.Length / count;
            for (long i = 0; i < count; i++)
            {
                long from = i * partLength;
                // The last piece takes the remainder. Example: length 10 in 3 pieces of 3 gives
                // 0-2, 3-5 and 6-9.
                long to = i == count - 1 ? fileInfo.Length - 1 : from + partLength - 1;
                tempFile.PartialFileInfos.Add(new PartialFileInfo { From = from, To = to, Position = from });
            }
        }
        else
        {
            // Without range support there is a single piece from 0, which cannot be split or
            // resumed.
            tempFile.PartialFileInfos.Add(new PartialFileInfo { From = 0, To = fileInfo.Length - 1, Position = 0 });
        }
        var filePath = Path.Combine(@params.Dir, @params.FileName);
        return Add(new DownloadTask(this, r_httpClient, tempFile, filePath, true, cancellationToken));
    }

    /// <summary>
    /// 获取远程文件的长度以及是否支持范围请求（请求第一个字节）
    /// </summary>
    public async Task<DownloadFileInfo> GetFileInfoAsync(string url, CancellationToken cancellationToken = default)
    {
        using var reqMsg = new HttpRequestMessage(HttpMethod.Get, url);
        // Asks for byte 0 only. A 206 reply with a Content-Range total shows range support and
        // gives the length.
        reqMsg.Headers.Range = new RangeHeaderValue(0, 0);
        // Reads headers only, so a server that ignores Range does not make this call pull the
        // whole body.
        using var response = await r_httpClient.SendAsync(reqMsg, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        var contentRange = response.Content.Headers.ContentRange;
        if (response.StatusCode == HttpStatusCode.PartialContent && contentRange?.Length != null)
        {
            return new DownloadFileInfo { Uri = new Uri(url), Length = contentRange.Length.Value, IsResumable = true };
        }
        // Otherwise the length comes from Content-Length, or is -1 when that header is absent.
        return new DownloadFileInfo { Uri = new Uri(url), Length = response.Content.Headers.ContentLength ?? -1, IsResumable = false };
    }

    /// <summary>
    /// 停止所有下载任务
    /// </summary>
    public void CancelAll()
    {
        // Stop only cancels each task's token. The lock keeps Add and Remove out while the loop
        // runs.
        lock (r_tasks)
        {
            foreach (var task in r_tasks)
            {
                task.Stop();
            }
        }
    }

    private DownloadTask Add(DownloadTask task)
    {
        lock (r_tasks)
        {
            r_tasks.Add(task);
        }
        return task;
    }

    internal void Remove(DownloadTask task)
    {
        lock (r_tasks)
        {
            r_tasks.Remove(task);
        }
    }
}
