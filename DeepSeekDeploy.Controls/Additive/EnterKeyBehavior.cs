/*
 * Attaches to a UserTextBox and runs a bound command when the Return key goes down. OnAttached
 * subscribes the KeyDown handler and OnDetaching removes it, so the handler lives only while the
 * behavior is attached. Command and CommandParameter are dependency properties, so both can be
 * bound in XAML.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using DeepSeekDeploy.Resources.Controls;

namespace DeepSeekDeploy.Controls.Additive
{
    /// <summary>
    /// 回车键执行
    /// </summary>
    public class EnterKeyBehavior : Behavior<UserTextBox>
    {
        #region 参数
        /// <summary>
        /// 执行方法命令
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(EnterKeyBehavior), new PropertyMetadata(null));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// 执行方法的参数
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(EnterKeyBehavior), new PropertyMetadata(null));
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler is added with +=, so a Return that an earlier handler already marked
            // handled never reaches OnKeyDown.
            AssociatedObject.KeyDown += OnKeyDown;
        }
        /// <summary>
        /// 卸载
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        /// <summary>
        /// 回车按下事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // CanExecute is asked with the same parameter that Execute later gets, and a null
            // Command makes the comparison false, so nothing runs. The key event is never marked
            // handled here.
            if (e.Key == Key.Return && Command?.CanExecute(CommandParameter) == true)
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
