/*
 * Attached properties that change Enter handling in a TextBox. Plain Enter runs a bound command,
 * Ctrl+Enter inserts a line break at the caret, and any other Enter combination is swallowed.
 * EnableCustomEnterBehavior subscribes PreviewKeyDown when set to true and unsubscribes it when
 * set to false. SingleEnterCommand and SingleEnterCommandParameter hold the command and its
 * argument for each TextBox. PreviewKeyDown tunnels before KeyDown, so marking Return handled
 * keeps the TextBox's own key handling from seeing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DeepSeekDeploy.Resources.Controls;

namespace DeepSeekDeploy.Controls.Additive
{
    public static class TextBoxEnterKeyBehavior
    {
        public static readonly DependencyProperty EnableCustomEnterBehaviorProperty =
            DependencyProperty.RegisterAttached("EnableCustomEnterBehavior", typeof(bool), typeof(TextBoxEnterKeyBehavior), new PropertyMetadata(false, OnEnableCustomEnterBehaviorChanged));

        public static void SetEnableCustomEnterBehavior(DependencyObject element, bool value)
            => element.SetValue(EnableCustomEnterBehaviorProperty, value);

        public static bool GetEnableCustomEnterBehavior(DependencyObject element)
            => (bool)element.GetValue(EnableCustomEnterBehaviorProperty);

        public static readonly DependencyProperty SingleEnterCommandProperty =
            DependencyProperty.RegisterAttached("SingleEnterCommand", typeof(ICommand), typeof(TextBoxEnterKeyBehavior), new PropertyMetadata(null));

        public static void SetSingleEnterCommand(DependencyObject element, ICommand value)
            => element.SetValue(SingleEnterCommandProperty, value);

        public static ICommand GetSingleEnterCommand(DependencyObject element)
            => (ICommand)element.GetValue(SingleEnterCommandProperty);

        public static readonly DependencyProperty SingleEnterCommandParameterProperty =
            DependencyProperty.RegisterAttached("SingleEnterCommandParameter", typeof(object), typeof(TextBoxEnterKeyBehavior), new PropertyMetadata(null));

        public static void SetSingleEnterCommandParameter(DependencyObject element, object value)
            => element.SetValue(SingleEnterCommandParameterProperty, value);

        public static object GetSingleEnterCommandParameter(DependencyObject element)
            => element.GetValue(SingleEnterCommandParameterProperty);

        private static void OnEnableCustomEnterBehaviorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TextBox textBox)
            {
                // The callback fires only when the value actually changes, so assigning true twice
                // in a row does not add a second handler.
                if ((bool)e.NewValue)
                {
                    textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
                }
                else
                {
                    textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
                }
            }
        }
        // 简单点击的单一回车键
        private static void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox && e.Key == Key.Return)
            {
                // Modifiers must equal Control exactly. Ctrl+Shift+Enter falls through to the last
                // branch and is swallowed.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    //插入新行
                    int caretIndex = textBox.CaretIndex;
                    // Example: Text "ab" with the caret at 1 becomes "a", a newline, then "b",
                    // with the caret at 3, just past the two-character Windows newline.
                    textBox.Text = textBox.Text.Insert(caretIndex, Environment.NewLine);
                    textBox.CaretIndex = caretIndex + Environment.NewLine.Length;
                    e.Handled = true; // 阻止默认行为
                }
                else if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    // The key is marked handled before the command runs, so Return is consumed
                    // even when no command is bound or CanExecute returns false.
                    e.Handled = true; // 阻止默认行为

                    if (textBox is UserTextBox newTextBox)
                    {
                        // UserTextBox gets its own hook before the command and runs it whether or
                        // not a command is bound.
                        newTextBox.HandleSingleEnterPress();
                    }
                    // 单一回车键的自定义逻辑，绑定触发命令
                    var command = GetSingleEnterCommand(textBox);
                    var commandParameter = GetSingleEnterCommandParameter(textBox);
                    // When no parameter is bound, or it is null, the TextBox's current text is
                    // passed instead.
                    commandParameter ??= textBox.Text;
                    if (command?.CanExecute(commandParameter) == true)
                    {
                        command.Execute(commandParameter);
                    }
                }
                else
                {
                    // 处理其他情况或忽略
                    e.Handled = true; // 阻止默认行为
                }
            }
        }
    }
}
