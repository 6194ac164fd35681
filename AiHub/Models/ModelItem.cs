/*
 * Bindable list entry that pairs a ModelInfo with this item's pull state, progress value, download
 * details and recommendation flags. Info holds the model's description, while the other properties
 * track its pull status and ranking. Each is stored through SetValue for change notification.
 */
using Torlavex.UI.Mvvm;

namespace AiHub.Models;

/// <summary>
/// 模型
/// </summary>
public class ModelItem : UIVm
{
    private ModelInfo _modelInfo;
    private ModelPullState _state;
    private double _progressValue;
    private DownloadInfo _downloadInfo;
    private bool isRecommend;
    /// <summary>
    /// The two recommendation flags are independent. Nothing here makes one imply the other or
    /// limits how many items carry either.
    /// </summary>
    private bool isMostRecommend;

    /// <summary>
    /// 模型的基础信息
    /// </summary>
    public ModelInfo Info
    {
        get => _modelInfo;
        set => this.SetValue(ref _modelInfo, value);
    }
    /// <summary>
    /// 状态
    /// </summary>
    public ModelPullState State
    {
        get => _state;
        set => this.SetValue(ref _state, value);
    }
    /// <summary>
    /// 进度值
    /// </summary>
    public double ProgressValue
    {
        get => _progressValue;
        set => this.SetValue(ref _progressValue, value);
    }

    /// <summary>
    /// 下载的信息
    /// </summary>
    public DownloadInfo DownloadInfo
    {
        get => _downloadInfo;
        set => this.SetValue(ref _downloadInfo, value);
    }

    /// <summary>
    /// 是否推荐
    /// </summary>
    public bool IsRecommend
    {
        get => isRecommend;
        set => this.SetValue(ref isRecommend, value);
    }
    /// <summary>
    /// 是否是首要推荐
    /// </summary>
    public bool IsMostRecommend
    {
        get => isMostRecommend;
        set => this.SetValue(ref isMostRecommend, value);
    }
}
