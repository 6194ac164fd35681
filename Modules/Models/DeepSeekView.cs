using CommunityToolkit.Mvvm.ComponentModel;
using ToastHelper = HandyControl.Controls.Toast;

namespace Modules.Models
{
    /// <summary>
    /// 进度窗口
    /// </summary>
    public class DeepSeekView : ObservableObject
    {
        /// <summary>
        /// Null means no progress value is known yet.
        /// </summary>
        private int? _progress;
        private bool _isDownloading;
        /// <summary>
        /// Plain property with no change notification, so replacing the model does not update
        /// bindings.
        /// </summary>
        public DeepSeekModel DeepSeek { get; set; }

        public int? Progress
        {
            get => _progress;
            set => SetProperty(ref _progress, value);
        }

        public bool IsDownloading
        {
            get => _isDownloading;
            set => SetProperty(ref _isDownloading, value);
        }
    }
}
