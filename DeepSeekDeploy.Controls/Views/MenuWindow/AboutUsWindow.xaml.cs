using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace DeepSeekDeploy.Controls.Views.MenuWindow
{
    /// <summary>
    /// AboutUsWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutUsWindow : Window
    {
        /// <summary>
        /// 关于页面是不允许打开两个，所以设置为单例模式
        /// </summary>
        private static AboutUsWindow _instance = null;

        /// <summary>
        /// 获取图标路径
        /// </summary>
        public string AppIconPath => "pack://application:,,,/Modules;component/Images/Icon/logo72px.png";

        /// <summary>
        /// 官方
        /// </summary>
        public string OfficialWebsite => "https://www.sampleapps.example/cn";

        /// <summary>
        /// 开发者
        /// </summary>

        public string Developer => "Example Software Inc.";

        /// <summary>
        /// 隐私政策
        /// </summary>
        /// 

        public string PrivacyPolicy => "https://www.sampleapps.example/moreapps/privacy_policy/deploymentTool/policy_cn.html";

        /// <summary>
        /// 用户协议
        /// </summary>
        /// 
        public string UserPolicy => "https://www.sampleapps.example/protocol/deploymentTool/protocol_cn.html";
        /// <summary>
        /// Value returns the window stored in _instance and creates one only while that field is
        /// null; closing the window clears the field.
        /// </summary>
        internal static Lazy<AboutUsWindow> Instance => new Lazy<AboutUsWindow>(() => _instance ?? (_instance = new AboutUsWindow()));


        public AboutUsWindow()
        {
            InitializeComponent();
            // The owner is the main window, so this window stays above it and is closed with it;
            // construct it only after MainWindow is set.
            this.Owner = Application.Current.MainWindow;
            //给属性绑定赋值
            this.DataContext = this;
            this.Closed += (s, e) => _instance = null;
        }


        // 按钮点击示例
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // The link is the button's Tag followed by its Content, so Tag holds the prefix
                // and the visible text completes the address.
                Link($"{button.Tag}{button.Content}");
            }
        }

         private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 打开链接
        /// </summary>
        /// <param name="url"></param>
        public void Link(string url)
        {
            try
            {
                // The link is opened only on Windows; elsewhere Link does nothing.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    using var process = new Process();
                    // UseShellExecute must be true so a URL opens in the default browser; with
                    // false, Process.Start treats it as an executable path.
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.FileName = url;
                    process.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 复制邮箱
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Email_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText("support@sampleapps.example");

            // The toast confirms the copy because the address is not shown as selected text.
            Toast.ToastView.Show("复制邮箱成功");
        }
    }
}
