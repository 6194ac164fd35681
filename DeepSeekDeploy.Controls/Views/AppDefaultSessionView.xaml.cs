/*
 * Handles input and compact-mode layout for the default chat session panel. The constructor
 * subscribes to the shared small-mode event, so the more-agent and function buttons hide in
 * compact mode and reappear otherwise. Pressing Enter in the input box sends the message through
 * the AppRightViewModel instance held in SimpleIoc. Shift+Enter inserts a line break at the caret,
 * and any other Enter combination is swallowed. The more button opens its own context menu above
 * itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Resources.Controls;
using DeepSeekDeploy.Event;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// 左侧AI对话助手默认会话界面
    /// 可以更多选择智能体或者知识库
    /// </summary>
    public partial class AppDefaultSessionView : UserControl
    {
        public AppDefaultSessionView()
        {
            InitializeComponent();

            // Removing the handler before adding it keeps this handler from being attached twice
            // to the static event.
            Events.IsSmallModeAction -= IsSmallModeHandler;
            Events.IsSmallModeAction += IsSmallModeHandler;
        }

        private void IsSmallModeHandler(bool isSmallMode)
        {
            if(isSmallMode)
            {
                // Hidden keeps the buttons' layout space, so the surrounding controls do not shift
                // when the mode changes.
                this.btnMoreAgent.Visibility = Visibility.Hidden;
                this.btnFunction.Visibility = Visibility.Hidden;
            }
            else
            {
                this.btnMoreAgent.Visibility = Visibility.Visible;
                this.btnFunction.Visibility = Visibility.Visible;
            }
        }

        private void CustomTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textBox = sender as UserTextBox;
            if (e.Key == Key.Return)
            {
                // Only plain Shift+Enter inserts a line break; Ctrl+Shift+Enter falls to the last
                // branch.
                if(Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // Example: with the caret at 5 in "HelloWorld", the text becomes "Hello" plus
                    // a newline plus "World", and the caret moves to 5 + NewLine.Length, which is
                    // 7 on Windows.
                    var currentCaretIndex = textBox.CaretIndex;
                    // 在光标位置插入换行符
                    textBox.Text = textBox.Text.Insert(currentCaretIndex, Environment.NewLine);
                    // 更新光标位置到换行符之后
                    textBox.CaretIndex = currentCaretIndex + Environment.NewLine.Length;
                    e.Handled = true; // 阻止回车键的默认行为
                }
                else if(Keyboard.Modifiers == ModifierKeys.None)
                {
                    // 调用你已有的事件或方法
                    HandleSingleEnterPress();
                    e.Handled = true; // 阻止回车键的默认行为
                }
                else
                {
                    // 阻止回车键的默认行为
                    e.Handled = true;
                }
            }
        }

        private void HandleSingleEnterPress()
        {
            var _ViewModel = SimpleIoc.Default.GetInstance<AppRightViewModel>();
            _ViewModel.SendMethod();
        }

        //更多按钮点击
        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null && btn.ContextMenu != null)
            {
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                btn.ContextMenu.IsOpen = true;
            }
        }
    }
}
