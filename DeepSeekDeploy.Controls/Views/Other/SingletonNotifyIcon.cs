/*
 * Keeps one lazily created tray icon and builds its context menu. InitializeNotifyIcon sets the
 * image, makes a click on the icon bring up the main window, calls Init, and attaches a menu with
 * open, settings, about and exit items. The settings and about items first bring up the main
 * window, then call SetUpDelegate or AboutUs if one is assigned. The exit item only calls
 * ExitClose, so callers supply the actual behaviour through these delegates.
 */
using System.Windows;
using System.Windows.Controls;
using DeepSeekDeployModels.Helper;

namespace DeepSeekDeploy.Controls.Views.Other
{
    public class SingletonNotifyIcon
    {
        /**
    关于我们页面显示
         */
        public delegate void aboutUsDelegate();
        /**
        * 定义一个委托

           */
        public delegate void exitCloseDelegate();

        /**
        * 定义一个设置中心委托

           */
        public delegate void setUpDelegate();

        private static SingletonNotifyIcon instance;
        private HandyControl.Controls.NotifyIcon notifyIcon;
        public exitCloseDelegate ExitClose;
        //关于我们
        public aboutUsDelegate AboutUs;
        //设置中心
        public setUpDelegate SetUpDelegate;

        /// <summary>
        /// 禁用默认构造函数
        /// </summary>
        private SingletonNotifyIcon()
        {

        }

        /// <summary>
        /// NotifyIcon属性
        /// </summary>
        public HandyControl.Controls.NotifyIcon UserNotifyIcon
        {
            // Both accessors go through Instance rather than this. Since only Instance can create
            // an object, they refer to the same icon. Assigning a new icon after
            // InitializeNotifyIcon leaves it without the configured menu and click handler.
            get
            {
                return Instance.notifyIcon;
            }
            set
            {
                Instance.notifyIcon = value;
            }
        }

        
        /// <summary>
        /// 获取类的单例
        /// </summary>
        public static SingletonNotifyIcon Instance
        {
            get
            {
                if (instance is null)
                {
                    // The first access creates the object together with a new NotifyIcon, so
                    // notifyIcon is non-null before InitializeNotifyIcon uses it.
                    instance = new SingletonNotifyIcon() { notifyIcon = new HandyControl.Controls.NotifyIcon() };
                }
                return instance;
            }
        }

        //初始化NotifyIcon
        public void InitializeNotifyIcon()
        {
            // Each call adds another Click handler to the same icon and builds a new menu. After
            // repeated calls, one click runs ShowMainWindow several times.
            Instance.notifyIcon.Icon = ImageSourceHelper.GetBitImageSource("pack://application:,,,/DeepSeekDeploy.Resources;component/Resources/AppDialogueImg/logo.png");
            Instance.notifyIcon.IsBlink = false;
            //双击托盘显示主界面
            Instance.notifyIcon.Click += new RoutedEventHandler(NotifyIcon_MouseDoubleClick);
            //完成初始化
            Instance.notifyIcon.Init();

            //托盘菜单
            ContextMenu notifyMenu = new ContextMenu { Width = 150 };
            MenuItem openMainWindow = new MenuItem { Header = "打开" };
            MenuItem aboutUs = new MenuItem { Header = "关于我们" };
            MenuItem exit = new MenuItem { Header = "退出" };
            // The order of Add calls sets the menu order: open, settings, about us, then exit.
            MenuItem setUp = new MenuItem { Header = "设置" };
            notifyMenu.Items.Add(openMainWindow);
            notifyMenu.Items.Add(setUp);
            notifyMenu.Items.Add(aboutUs);
            notifyMenu.Items.Add(exit);
            setUp.Click += new RoutedEventHandler(SetUpMenuItem_Click);
            //菜单项事件
            openMainWindow.Click += new RoutedEventHandler(OpenMainWindowMenuItem_Click);
            exit.Click += new RoutedEventHandler(ExitMenuItem_Click);
            aboutUs.Click += new RoutedEventHandler(AboutUsMenuItem_Click);

            Instance.notifyIcon.ContextMenu = notifyMenu;
        }


        //打开主界面
        private void OpenMainWindowMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
        }

        //进入设置界面
        private void SetUpMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            // With no delegate assigned, the settings item only shows the main window.
            if (SetUpDelegate != null)
            {
                SetUpDelegate();
            }
        }

        //关于我们
        private void AboutUsMenuItem_Click(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
            if (AboutUs != null)
                AboutUs();
        }

        //退出应用程序
        private void ExitMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // If ExitClose is unassigned, the exit item does nothing.
            if (ExitClose != null)
                ExitClose();
        }

        //托盘鼠标双击事件
        private void NotifyIcon_MouseDoubleClick(object sender, RoutedEventArgs e)
        {
            ShowMainWindow();
        }

        /// <summary>
        /// 展示主界面
        /// </summary>
        private void ShowMainWindow()
        {
            // The icon click and every menu item except exit route through here.
            TopmostUtility.TopmostWindows();
        }
    }
}
