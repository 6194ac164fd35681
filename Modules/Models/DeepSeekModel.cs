namespace Modules.Models
{
    /// <summary>
    /// 进度窗口展示的模型（DeepSeekView.DeepSeek）
    /// </summary>
    public class DeepSeekModel
    {
    }
}
