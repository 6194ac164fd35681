using System.Windows.Controls;

namespace DeepSeekDeploy.Resources.Controls
{
    /// <summary>
    /// 模型/知识库选择框 (the views use it as a plain ComboBox)
    /// </summary>
    public class SmartComboBox : ComboBox
    {
    }
}
