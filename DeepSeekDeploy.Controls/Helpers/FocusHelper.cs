/*
 * A bool attached property that moves keyboard focus into a TextBox when it changes to true.
 * Focusing is queued on the TextBox's dispatcher, so it runs after the current property change
 * completes. Only changes fire the callback, so the flag must return to false before another true
 * can refocus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Helpers
{
    public static class FocusHelper
    {
        public static readonly DependencyProperty IsFocusedProperty =
       DependencyProperty.RegisterAttached("IsFocused", typeof(bool), typeof(FocusHelper),
           new PropertyMetadata(false, (d, e) =>
           {
               if (d is TextBox tb && (bool)e.NewValue)
               {
                   tb.Dispatcher.BeginInvoke(() =>
                   {
                       tb.Focus();
                       Keyboard.Focus(tb);
                   });
               }
           }));

        public static bool GetIsFocused(DependencyObject obj) => (bool)obj.GetValue(IsFocusedProperty);
        public static void SetIsFocused(DependencyObject obj, bool value) => obj.SetValue(IsFocusedProperty, value);
    }
}
