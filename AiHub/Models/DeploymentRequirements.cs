/*
 * Bindable hardware thresholds for deploying a model, used by ModelInfo for both minimum and
 * recommended levels. Each property stores its field through SetValue, so a bound UI sees changes.
 * Numeric fields default to 0 and string model fields default to null; the property docs treat
 * both as no limit. Memory, video memory and disk sizes are whole gigabytes, and CPU frequency is
 * GHz.
 */
using Torlavex.UI.Mvvm;

namespace AiHub.Models;

/// <summary>
/// 部署要求
/// </summary>
public class DeploymentRequirements : UIVm
{
    private int _cpuCores = 0;
    private float _cpuFrequency = 0;
    private string _cpuModel;
    private long _memorySize = 0;
    /// <summary>
    /// Defaults to false, which by the property's doc means integrated graphics only rather than no
    /// preference. This flag has no neutral value.
    /// </summary>
    private bool _gpuRequired = false;
    private long _videoMemorySize = 0;
    private string _gpuModel;
    private long diskSpaceRequired = 0;
    private bool _ssdRecommended = false;

    /// <summary>
    /// CPU核心数(0表示不限制核心数)
    /// </summary>
    public int CpuCores
    {
        get => _cpuCores;
        set => this.SetValue(ref _cpuCores, value);
    }

    /// <summary>
    /// CPU频率GHz(0表示不限制频率)
    /// </summary>
    public float CpuFrequency
    {
        get => _cpuFrequency;
        set => this.SetValue(ref _cpuFrequency, value);
    }

    /// <summary>
    /// 指定CPU型号或型号关键字(示例："i7-12700H");
    /// (值为空表示不限制)
    /// </summary>
    public string CpuModel
    {
        get => _cpuModel;
        set => this.SetValue(ref _cpuModel, value);
    }

    /// <summary>
    /// 内存大小(GB, 0表示不限制大小)
    /// </summary>
    public long MemorySize
    {
        // Stored as a long count of whole gigabytes, so a value of 16 means 16 GB and a fractional
        // amount such as 7.5 GB cannot be expressed.
        get => _memorySize;
        set => this.SetValue(ref _memorySize, value);
    }

    /// <summary>
    /// 是否必须独立GPU(true表示只能使用独立显卡, false表示只能使用集成显卡)
    /// </summary>
    public bool GpuRequired
    {
        get => _gpuRequired;
        set => this.SetValue(ref _gpuRequired, value);
    }

    /// <summary>
    /// 显存大小(GB, 0表示不限制大小)
    /// </summary>
    public long VideoMemorySize
    {
        get => _videoMemorySize;
        set => this.SetValue(ref _videoMemorySize, value);
    }

    /// <summary>
    /// 指定GPU显卡型号或型号关键字(示例: "NVIDIA-Geforce-4060Ti");
    /// (值为空表示不限制)
    /// </summary>
    public string GpuModel
    {
        get => _gpuModel;
        set => this.SetValue(ref _gpuModel, value);
    }

    /// <summary>
    /// 磁盘剩余空间GB（0表示不限制）
    /// </summary>
    public long DiskSpaceRequired
    {
        get => diskSpaceRequired;
        set => SetValue(ref diskSpaceRequired, value);
    }

    /// <summary>
    /// 是否推荐使用SSD固态硬盘(优化IOPS性能)（保留字段，暂不需要此处的功能）
    /// </summary>
    public bool SsdRecommended
    {
        get => _ssdRecommended;
        set => this.SetValue(ref _ssdRecommended, value);
    }
}
