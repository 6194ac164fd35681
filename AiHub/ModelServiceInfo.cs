/*
 * Bindable status of a deployable service, holding install State, progress value and download
 * details. IsExists is true only while State is Deployed or Runing.
 */
using Torlavex.UI.Mvvm;

namespace AiHub;

public class ModelServiceInfo : UIVm
{
    private ZipInstallState _state;
    /// <summary>
    /// 部署状态
    /// </summary>
    public ZipInstallState State
    {
        get => _state;
        set
        {
            // IsExists has no setter to raise its own notification, so it is announced whenever
            // SetValue reports that State changed.
            if (this.SetValue(ref _state, value))
            {
                this.OnPropertyChanged(nameof(this.IsExists));
            }
        }
    }

    /// <summary>
    /// 是否部署标识。true已部署，false未部署
    /// </summary>
    public bool IsExists => State == ZipInstallState.Deployed
        || State == ZipInstallState.Runing;

    private double _progressValue = 0;
    /// <summary>
    /// 进度条的值
    /// </summary>
    public double ProgressValue
    {
        get => _progressValue;
        set => this.SetValue(ref _progressValue, value);
    }

    private DownloadInfo _downloadInfo = null;
    /// <summary>
    /// 下载的信息
    /// </summary>
    public DownloadInfo DownloadInfo
    {
        get => _downloadInfo;
        set => this.SetValue(ref _downloadInfo, value);
    }
}
