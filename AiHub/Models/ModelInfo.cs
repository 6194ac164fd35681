/*
 * Bindable description of one downloadable model. It holds the id, the name registered in Ollama,
 * group, size in bytes, description, family, two spare fields, version tags for the model server
 * and chat client, and minimum and recommended hardware requirements. Each stored property goes
 * through SetValue for change notification. IsRagModel is derived from ModelFamily.
 */
using Torlavex.UI.Mvvm;

namespace AiHub.Models;

/// <summary>
/// 模型的信息
/// </summary>
public class ModelInfo : UIVm
{
    private string _id;
    /// <summary>
    /// 唯一标识
    /// </summary>
    public string Id
    {
        get => _id;
        set => this.SetValue(ref _id, value);
    }

    private string modelServerVersion;

    /// <summary>
    /// 模型服务器版本（用于版本检测，保证每个版本的模型服务器只能使用自身版本的模型Tag）
    /// </summary>
    public string ModelServerVersion
    {
        get => modelServerVersion;
        set => SetValue(ref modelServerVersion, value);
    }

    private string chatBoxVersion;

    /// <summary>
    /// 对话客户端的版本（用于版本检测，保证每个版本的模型服务器只能使用自身版本的模型Tag）
    /// </summary>
    public string ChatBoxVersion
    {
        get => chatBoxVersion;
        set => SetValue(ref chatBoxVersion, value);
    }

    private string _name;
    /// <summary>
    /// 模型名称
    /// 模型的名称也就是在ollama中注册的模型名
    /// </summary>
    public string Name
    {
        get => _name;
        set => this.SetValue(ref _name, value);
    }

    private string _group;
    /// <summary>
    /// 所属组
    /// </summary>
    public string Group
    {
        get => _group;
        set => this.SetValue(ref _group, value);
    }

    private long _size;
    /// <summary>
    /// 模型大小（单位：字节） 1024 * 1024 * 1024 = 1GB
    /// </summary>
    public long Size
    {
        // Bytes, so a 4 GB model is 4 * 1024 * 1024 * 1024 = 4294967296. A long holds sizes above
        // the int limit of about 2 GB.
        get => _size;
        set => this.SetValue(ref _size, value);
    }

    private string _description;
    /// <summary>
    /// 模型描述
    /// </summary>
    public string Description
    {
        get => _description;
        set => this.SetValue(ref _description, value);
    }

    /// <summary>
    /// Starts as an empty string rather than null, so IsRagModel is false until a family such as
    /// "bert" is set.
    /// </summary>
    private string _modelFamily = "";
    /// <summary>
    /// 模型家族（llama、bert）
    /// </summary>
    public string ModelFamily
    {
        get => _modelFamily;
        set => this.SetValue(ref _modelFamily, value);
    }

    /// <summary>
    /// 是否为RAG模型（RAG模型是嵌入模型，需要特殊处理）
    /// </summary>
    public bool IsRagModel => ModelFamily == "bert";

    private string _remark1;
    /// <summary>
    /// 备用字段1
    /// </summary>
    public string Remark1
    {
        get => _remark1;
        set => this.SetValue(ref _remark1, value);
    }

    private string _remark2;
    /// <summary>
    /// 备用字段2
    /// </summary>
    public string Remark2
    {
        get => _remark2;
        set => this.SetValue(ref _remark2, value);
    }

    /// <summary>
    /// Null until assigned, so readers must allow for a model that states no requirements; the same
    /// holds for RecommendedRequirements.
    /// </summary>
    private DeploymentRequirements _minimumRequirements;
    /// <summary>
    /// 最低部署要求
    /// </summary>
    public DeploymentRequirements MinimumRequirements
    {
        get => _minimumRequirements;
        set => this.SetValue(ref _minimumRequirements, value);
    }

    private DeploymentRequirements _recommendedRequirements;
    /// <summary>
    /// 推荐部署要求
    /// </summary>
    public DeploymentRequirements RecommendedRequirements
    {
        get => _recommendedRequirements;
        set => this.SetValue(ref _recommendedRequirements, value);
    }
}
