/*
 * Declares a bool attached property, default false, that any DependencyObject can carry. It
 * registers no change callback, so setting it only stores the value for styles, triggers or
 * bindings to read.
 */
using System.Windows;

namespace DeepSeekDeploy.Controls.Additive
{
    public static class CustomProperties
    {
        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.RegisterAttached(
                "IsHighlighted",
                typeof(bool),
                typeof(CustomProperties),
                new FrameworkPropertyMetadata(false));

        public static bool GetIsHighlighted(DependencyObject obj)
        {
            return (bool)obj.GetValue(IsHighlightedProperty);
        }

        public static void SetIsHighlighted(DependencyObject obj, bool value)
        {
            obj.SetValue(IsHighlightedProperty, value);
        }
    }
}
