using System.Windows;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Additive
{
    public static class FocusHelper
    {
        public static readonly DependencyProperty ClearFocusProperty =
            DependencyProperty.RegisterAttached("ClearFocus", typeof(bool), typeof(FocusHelper), new PropertyMetadata(false, OnClearFocusChanged));

        /// <summary>
        /// Only a change to true acts. Because the flag is reset to false, the next true is a
        /// change again and clears focus again. The reset keeps a binding on the flag.
        /// </summary>
        private static void OnClearFocusChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue && d is UIElement element)
            {
                // 先锁定作用域，再移除焦点
                var scope = FocusManager.GetFocusScope(element);
                // Clearing the scope's focused element as well as keyboard focus stops WPF from
                // restoring logical focus to the element when the scope is activated again.
                FocusManager.SetFocusedElement(scope, null);
                Keyboard.ClearFocus();

                // 重置标志避免重复触发
                element.SetCurrentValue(ClearFocusProperty, false);
            }
        }

        public static bool GetClearFocus(DependencyObject obj) => (bool)obj.GetValue(ClearFocusProperty);
        public static void SetClearFocus(DependencyObject obj, bool value) => obj.SetValue(ClearFocusProperty, value);
    }
}
