using AiHub.Models;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace AiHub;

/// <summary>
/// 模型管理：模型目录、一键部署、ollama服务和聊天客户端
/// </summary>
public interface IModelManager
{
    /// <summary>
    /// 下载源类型（"Default"、"Tencent"）
    /// </summary>
    string DownloadSourceType { get; set; }
    string DownloadDir { get; }
    string ServiceDir { get; }
    string ChatClientDir { get; }
    string ModelsDir { get; }
    ModelServiceInfo ServiceInfo { get; }
    ModelServiceInfo ChatClientInfo { get; }
    ObservableCollection<ModelItem> Models { get; }
    event EventHandler<MessageNotifyEventArgs> MessageNotify;

    Task UpdateDataAsync();
    Task CheckServiceInfoAsync();
    Task CheckChatClientInfoAsync();
    Task EnsureStartServiceAsync();
    Task StopServiceAsync();
    void OpenChatClient();
    void CloseChatClient();
    /// <summary>
    /// Model length plus the ollama zip length when ollama is not installed. Both lengths are asked
    /// from the servers.
    /// </summary>
    Task<long> GetTotalDownloadLength(string name);
    Task OneClickDeployAsync(string name, ProgressCallback progressCallback = null);
    void CancelOneClick(string name);
    /// <summary>
    /// Stops every file download and cancels each model's running flow.
    /// </summary>
    void CancelAll();
}
