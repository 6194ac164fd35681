using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace AiHub;

/// <summary>
/// Downloads the unfinished pieces of one file at once, records progress in the temp file and
/// renames it to the target when every piece is complete.
/// </summary>
internal class DownloadTask : IDownloadTask
{
    private readonly FileDownloader r_owner;
    private readonly HttpClient r_httpClient;
    private readonly DownloadTempFile r_tempFile;
    private readonly string r_filePath;
    private readonly string r_tempPath;
    private readonly bool r_isNew;
    private readonly CancellationTokenSource r_cts;
    /// <summary>
    /// 通知间隔（毫秒）
    /// </summary>
    internal static int NotifyInterval { get; set; } = 500;

    public object Tag { get; set; }
    public DownloadTaskState State { get; private set; } = DownloadTaskState.None;
    public event EventHandler<DownloadInfoNotifyEventArgs> DownloadInfoNotify;

    public DownloadTask(FileDownloader owner, HttpClient httpClient, DownloadTempFile tempFile, string filePath, bool isNew, CancellationToken cancellationToken)
    {
        r_owner = owner;
        r_httpClient = httpClient;
        r_tempFile = tempFile;
        r_filePath = filePath;
        // The target path plus the downloader's extension, which is the same name
        // DownloadTempFile.Read looks for.
        r_tempPath = filePath + owner.DownloadTempFileExt;
        r_isNew = isNew;
        // Linked so that both Stop and the caller's token end the download. Resumed tasks are
        // created with CancellationToken.None.
        r_cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
    }

    /// <summary>
    /// Position is the next offset to write in a piece, so Position - From is its byte count.
    /// Example: From 1000 and Position 1500 give 500.
    /// </summary>
    private long DownloadedLength => r_tempFile.PartialFileInfos.Sum(p => p.Position - p.From);

    public async Task StartAsync()
    {
        var info = r_tempFile.FileInfo;
        var parts = r_tempFile.PartialFileInfos;
        State = DownloadTaskState.Downloading;
        bool failed = false;
        double speed = 0;
        try
        {
            // The target folder may not exist yet on a first download.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(r_filePath)));
            if (!info.IsResumable)
            {
                // Without range requests the file can only be fetched again from the start.
                parts.ForEach(p => p.Position = p.From);
            }
            // Non-resumable downloads always start a fresh file, matching the positions reset
            // above.
            using (var writer = new DownloadFileWriter(r_tempPath, r_isNew || !info.IsResumable))
            {
                if (info.IsResumable)
                {
                    // Saves the record before any data arrives. Writing it at info.Length also
                    // grows the file to the full data size.
                    await writer.SaveAsync(r_tempFile, info.Length);
                }
                async Task RunPartAsync(PartialFileInfo part)
                {
                    try
                    {
                        await new PartialFileDownloader(r_httpClient, writer, info, part).StartAsync(r_cts.Token);
                    }
                    catch when (!r_cts.IsCancellationRequested)
                    {
                        // One failed piece stops the others; what was written stays for a resume.
                        failed = true;
                        r_cts.Cancel();
                        throw;
                    }
                }
                // Pieces already completed by an earlier run are skipped. All pieces write through
                // the one writer.
                var all = Task.WhenAll(parts.Where(p => !p.IsCompleted).Select(RunPartAsync).ToArray());
                var sw = Stopwatch.StartNew();
                long lastLength = DownloadedLength;
                // Wakes every NotifyInterval milliseconds to save progress and report, until every
                // piece has ended.
                while (await Task.WhenAny(all, Task.Delay(NotifyInterval)) != all)
                {
                    long length = DownloadedLength;
                    // Bytes since the last tick divided by the elapsed seconds, with a 1 ms floor
                    // so the division is never by zero. Example: 2,000,000 bytes in 0.5 s give
                    // 4,000,000 bytes/s.
                    speed = (length - lastLength) / Math.Max(sw.Elapsed.TotalSeconds, 0.001);
                    lastLength = length;
                    sw.Restart();
                    if (info.IsResumable)
                    {
                        await writer.SaveAsync(r_tempFile, info.Length);
                    }
                    Notify(speed);
                }
                try
                {
                    await all;
                }
                catch when (!failed)
                {
                    // Cancelled reads may end with an exception instead of a plain stop.
                }

                // Without ranges a known length must still be reached, since a dropped connection
                // also ends the read loop.
                bool completed = !failed && !r_cts.IsCancellationRequested
                    && (info.IsResumable ? parts.All(p => p.IsCompleted) : info.Length < 0 || DownloadedLength == info.Length);
                if (completed)
                {
                    // Cuts off the trailer. When the length is unknown, the file keeps exactly
                    // what arrived.
                    writer.SetLength(info.IsResumable ? info.Length : DownloadedLength);
                }
                else
                {
                    if (info.IsResumable)
                    {
                        await writer.SaveAsync(r_tempFile, info.Length);
                    }
                    // A stop from outside counts as Stopped and a failed piece as Error. Either
                    // way the temp file stays.
                    State = r_cts.IsCancellationRequested && !failed ? DownloadTaskState.Stopped : DownloadTaskState.Error;
                }
            }
            // Reached with Downloading only when the download completed. The writer is already
            // disposed here, so the file can be renamed.
            if (State == DownloadTaskState.Downloading)
            {
                // File.Move does not overwrite, so an existing target is deleted first.
                if (File.Exists(r_filePath))
                {
                    File.Delete(r_filePath);
                }
                File.Move(r_tempPath, r_filePath);
                State = DownloadTaskState.Completed;
            }
        }
        catch (Exception ex)
        {
            Torlavex.Common.TorlavexDev.Logger.Debug(ex.ToString(), nameof(DownloadTask));
            // Exceptions from setup, the writer or the rename follow the same Stopped/Error rule.
            State = r_cts.IsCancellationRequested && !failed ? DownloadTaskState.Stopped : DownloadTaskState.Error;
        }
        // One final notification always carries the end state.
        Notify(speed);
    }

    private void Notify(double speed)
    {
        // Handler exceptions are swallowed so they cannot break the progress loop.
        try
        {
            DownloadInfoNotify?.Invoke(this, new DownloadInfoNotifyEventArgs(new DownloadInfo
            {
                State = State,
                DownloadSpeed = speed,
                FileInfo = r_tempFile.FileInfo,
                PartialFileInfos = r_tempFile.PartialFileInfos.ToArray(),
            }));
        }
        catch
        {

        }
    }

    public void Stop()
    {
        try
        {
            // Cancel after Dispose throws ObjectDisposedException. Ignoring it makes Stop harmless
            // after disposal.
            r_cts.Cancel();
        }
        catch (ObjectDisposedException)
        {

        }
    }

    public void Dispose()
    {
        // Unregisters from the downloader so CancelAll no longer reaches this task.
        r_owner.Remove(this);
        r_cts.Dispose();
    }
}
