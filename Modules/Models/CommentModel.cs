/*
 * Holds one question-and-answer record, each side carrying text and a WPF image source, as
 * settable properties for binding.
 */
using System.Windows.Media;
using ToastHelper = HandyControl.Controls.Toast;

namespace Modules.Models
{
    /// <summary>
    /// 详情搜索记录
    /// </summary>
    public class CommentModel
    {
        public string Question { get; set; }
        public string Answer { get; set; }
        public ImageSource QuestionImage { get; set; }
        public ImageSource AnswerImage { get; set; }
    }
}
