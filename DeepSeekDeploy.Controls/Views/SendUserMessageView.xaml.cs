using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Event;
using DeepSeekDeploy.Resources.Controls;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Views
{
    /// <summary>
    /// SendUserMessageView.xaml 的交互逻辑
    /// </summary>
    public partial class SendUserMessageView : UserControl
    {
        public SendUserMessageView()
        {
            InitializeComponent();

            // Removing before adding keeps the static event from holding two subscriptions of this
            // handler if the constructor runs more than once on the same instance. The handler
            // leaves the event while the view is unloaded and comes back when it loads again.
            Events.IsSmallModeAction -= IsSmallModeHandler;
            Events.IsSmallModeAction += IsSmallModeHandler;
            Loaded += (s, e) => { Events.IsSmallModeAction -= IsSmallModeHandler; Events.IsSmallModeAction += IsSmallModeHandler; };
            Unloaded += (s, e) => Events.IsSmallModeAction -= IsSmallModeHandler;
        }

        /// <summary>
        /// Small mode hides the function button; any other state shows it again.
        /// </summary>
        private void IsSmallModeHandler(bool isSmallMode)
        {
            if(isSmallMode)
            {
                btnFunction.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnFunction.Visibility = Visibility.Visible;
            }
        }

        private void CustomTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var textbox = sender as UserTextBox;
            // Every Return press is marked handled, so the text box itself never inserts a line
            // break; only the Shift branch adds one by hand.
            if (e.Key == Key.Return)
            {
                if (Keyboard.Modifiers == ModifierKeys.Shift)
                {
                    // 插入换行符到光标位置
                    int caretIndex = textbox.CaretIndex;
                    textbox.Text = textbox.Text.Insert(caretIndex, Environment.NewLine);
                    // Rewriting Text resets the caret, so it is put back just after the inserted
                    // line break (caret 5 becomes 7 with a two-character break).
                    textbox.CaretIndex = caretIndex + Environment.NewLine.Length;

                    e.Handled = true;
                }
                else if (Keyboard.Modifiers == ModifierKeys.None)
                {
                    e.Handled = true;
                    HandleSingleEnterPress();
                }
                else
                {
                    // Ctrl, Alt or other Return combinations do nothing at all.
                    e.Handled = true; // 忽略其他组合
                }
            }

        }

        /// <summary>
        /// Sends through the view model registered in SimpleIoc rather than this control's
        /// DataContext.
        /// </summary>
        private void HandleSingleEnterPress()
        {
            // 在这里处理单个 Enter 键的逻辑，例如发送消息
            SendUserMessageViewModel viewModel = SimpleIoc.Default.GetInstance<SendUserMessageViewModel>();
            viewModel.SendMethod();
        }

        private void MoreButton_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn != null && btn.ContextMenu != null)
            {
                // Anchoring the menu to the button and placing it on top makes it open above the
                // button instead of at the mouse position.
                btn.ContextMenu.PlacementTarget = btn;
                btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                btn.ContextMenu.IsOpen = true;
            }
        }
    }
}
