/*
 * Shows a contact dialog owned by the application's main window. It uses itself as DataContext, so
 * the XAML binds the service name and the QR code image path to its own properties; Close_Click
 * closes it.
 */
using System.Windows;

namespace DeepSeekDeploy.Controls.Views.MenuWindow
{
    /// <summary>
    /// ContactUsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ContactUsWindow : Window
    {
        public string ServiceName => " \"星河Windows应用\" ";
        public string QrcodeUrl => $"pack://application:,,,/Modules;component/Images/ContactUs/serviceman-wx-qrcode.png";


        public ContactUsWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            this.DataContext = this;
        }
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
