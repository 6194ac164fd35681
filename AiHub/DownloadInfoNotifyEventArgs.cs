using System;

namespace AiHub
{
    /// <summary>
    /// Carries the download info to progress listeners.
    /// </summary>
    public class DownloadInfoNotifyEventArgs : EventArgs
    {
        public DownloadInfo DownloadInfo { get; }
        public DownloadInfoNotifyEventArgs(DownloadInfo downloadInfo)
        {
            DownloadInfo = downloadInfo;
        }
    }
}
