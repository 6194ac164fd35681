using AiHub.Models;
using System.Collections.Generic;

namespace AiHub;

/// <summary>
/// 模型信息
/// </summary>
public class ModelsData
{
    /// <summary>
    /// 默认下载源类型
    /// </summary>
    public string DefaultDownloadSourceType { get; set; }
    /// <summary>
    /// 各种模型的下载源：key（名称）：archive类型/windows、value：下载信息
    /// </summary>
    public Dictionary<string, DownloadSourceInfo[]> DownloadSourceDic { get; set; }

    /// <summary>
    /// 所有模型
    /// </summary>
    public ModelInfo[] Models { get; set; }
}
