/*
 * Holds one archive install's name, download source, downloaded file name, progress reporter and
 * cancellation token.
 */
using System.Threading;

namespace AiHub;

public class ZipInstallContext
{
    public string Name { get; set; }
    public DownloadSourceInfo DownloadSource { get; set; }
    public string DownloadFileName { get; set; }
    public ProgressCallback ProgressCallback { get; set; }
    /// <summary>
    /// 取消操作时指示传播的令牌
    /// </summary>
    public CancellationToken CancellationToken { get; set; }
}
