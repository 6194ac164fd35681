// Stand-in for HandyControl's Dialog: shows a content as a modal overlay over the window (or
// element) registered with Dialog.Token, else over the active or main window. Where the host has
// no adorner layer the content is shown in a small owned window instead.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public class Dialog : ContentControl
    {
        private static readonly Dictionary<string, FrameworkElement> Hosts = new Dictionary<string, FrameworkElement>();

        private Action _close;

        /// <summary>Set on a window (or element) to make it the host of dialogs shown with this token.</summary>
        public static readonly DependencyProperty TokenProperty = DependencyProperty.RegisterAttached(
            "Token", typeof(string), typeof(Dialog), new PropertyMetadata(null, OnTokenChanged));

        public static void SetToken(DependencyObject element, string value) => element.SetValue(TokenProperty, value);

        public static string GetToken(DependencyObject element) => (string)element.GetValue(TokenProperty);

        private static void OnTokenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is FrameworkElement element))
                return;
            if (e.OldValue is string oldToken && Hosts.TryGetValue(oldToken, out var old) && old == element)
                Hosts.Remove(oldToken);
            if (e.NewValue is string token && token.Length > 0)
                Hosts[token] = element;
        }

        public bool IsClosed { get; private set; }

        /// <summary>Raised once when the dialog closes.</summary>
        public event EventHandler Closed;

        public static Dialog Show<T>(string token = "") where T : new() => Show(new T(), token);

        public static Dialog Show(object content, string token = "")
        {
            var dialog = new Dialog { Content = content, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
            FrameworkElement host = null;
            if (!string.IsNullOrEmpty(token) && Hosts.TryGetValue(token, out var registered) && registered.IsVisible)
                host = registered;
            var app = Application.Current;
            host = host ?? app?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? app?.MainWindow;

            var target = host is Window window ? window.Content as UIElement : host;
            var layer = target != null ? AdornerLayer.GetAdornerLayer(target) : null;
            if (layer != null)
            {
                var adorner = new DialogAdorner(target, dialog);
                layer.Add(adorner);
                dialog._close = () => layer.Remove(adorner);
            }
            else
            {
                var owner = host as Window ?? (host != null ? Window.GetWindow(host) : null);
                var child = new Window
                {
                    Content = dialog,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    WindowStyle = WindowStyle.None,
                    ResizeMode = ResizeMode.NoResize,
                    ShowInTaskbar = false,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                };
                if (owner != null && owner.IsVisible)
                {
                    child.Owner = owner;
                    child.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    owner.IsEnabled = false;
                }
                child.Closed += (s, e) =>
                {
                    if (child.Owner != null)
                        child.Owner.IsEnabled = true;
                    dialog.Close();
                };
                dialog._close = () => { if (child.IsVisible) child.Close(); };
                child.Show();
            }
            return dialog;
        }

        public void Close()
        {
            if (IsClosed)
                return;
            IsClosed = true;
            _close?.Invoke();
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A dimming layer over the host with the dialog centred on it.</summary>
        private sealed class DialogAdorner : Adorner
        {
            private readonly Grid _root;

            public DialogAdorner(UIElement host, Dialog dialog) : base(host)
            {
                _root = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x66, 0, 0, 0)) };
                _root.Children.Add(dialog);
                AddVisualChild(_root);
            }

            protected override int VisualChildrenCount => 1;

            protected override Visual GetVisualChild(int index) => _root;

            protected override Size MeasureOverride(Size constraint)
            {
                _root.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                _root.Arrange(new Rect(finalSize));
                return finalSize;
            }
        }
    }
}
