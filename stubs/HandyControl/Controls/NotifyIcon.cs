// Stand-in for HandyControl's tray icon, drawn with the Windows Forms tray icon: a left click
// raises Click, a right click opens the ContextMenu at the pointer. Blinking is not drawn.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Forms = System.Windows.Forms;

namespace HandyControl.Controls
{
    public class NotifyIcon : FrameworkElement
    {
        private Forms.NotifyIcon _trayIcon;

        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NotifyIcon));

        public event RoutedEventHandler Click
        {
            add => AddHandler(ClickEvent, value);
            remove => RemoveHandler(ClickEvent, value);
        }

        public ImageSource Icon { get; set; }

        public bool IsBlink { get; set; }

        /// <summary>Puts the icon in the tray (again with the current Icon when called again).</summary>
        public void Init()
        {
            if (_trayIcon == null)
            {
                _trayIcon = new Forms.NotifyIcon();
                _trayIcon.MouseClick += TrayIcon_MouseClick;
                if (Application.Current != null)
                    Application.Current.Exit += (s, e) => _trayIcon.Dispose();
            }
            _trayIcon.Icon = ToIcon(Icon);
            var title = Application.Current?.MainWindow?.Title ?? "";
            _trayIcon.Text = title.Length > 63 ? title.Substring(0, 63) : title;
            _trayIcon.Visible = true;
        }

        private void TrayIcon_MouseClick(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Left)
            {
                RaiseEvent(new RoutedEventArgs(ClickEvent, this));
            }
            else if (e.Button == Forms.MouseButtons.Right && ContextMenu != null)
            {
                ContextMenu.Placement = PlacementMode.MousePoint;
                ContextMenu.IsOpen = true;
            }
        }

        private static System.Drawing.Icon ToIcon(ImageSource source)
        {
            if (!(source is BitmapSource bitmap))
                return System.Drawing.SystemIcons.Application;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (var image = new System.Drawing.Bitmap(stream))
                using (var small = new System.Drawing.Bitmap(image, new System.Drawing.Size(32, 32)))
                {
                    return System.Drawing.Icon.FromHandle(small.GetHicon());
                }
            }
        }
    }
}
