using System.Windows.Controls;

namespace DeepSeekDeploy.Resources.Controls
{
    /// <summary>
    /// 聊天输入框
    /// </summary>
    public class UserTextBox : TextBox
    {
        /// <summary>
        /// A plain Enter is about to send: the text is written to its binding first, so the
        /// command reads what was typed even when the binding updates on lost focus.
        /// </summary>
        public void HandleSingleEnterPress()
        {
            GetBindingExpression(TextProperty)?.UpdateSource();
        }
    }
}
