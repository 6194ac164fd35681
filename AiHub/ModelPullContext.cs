/*
 * Mutable state for one model pull: target model, download source, Modelfile and its file name,
 * progress reporter, cancellation token, plus flags for a successful deployment and for an
 * in-progress Ollama or chat-client install.
 */
using System.Threading;

namespace AiHub;

public class ModelPullContext
{
    public string ModelName { get; set; }
    public DownloadSourceInfo DownloadSource { get; set; }
    public Models.ModelItem Model { get; set; }
    public string Modelfile { get; set; }
    public string ModelFileName { get; set; }
    public bool DeploymentSuccess { get; set; } = false;
    public ProgressCallback ProgressCallback { get; set; }
    public CancellationToken CancellationToken { get; set; }
    /// <summary>
    /// 安装ollama标识
    /// </summary>
    public bool ServiceInstalling { get; set; } = false;
    /// <summary>
    /// 安装chatclient标识
    /// </summary>
    public bool ChatClientInstalling { get; set; } = false;
}
