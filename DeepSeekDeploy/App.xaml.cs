using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using DeepSeekDeploy.Controls;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Controls.Models.Rag;
using DeepSeekDeploy.Controls.Views.MenuWindow;
using DeepSeekDeploy.Controls.Views.Other;
using DeepSeekDeploy.DataDB;
using DeepSeekDeploy.DataDB.DataAccess;
using DeepSeekDeploy.DataDB.Models;
using DeepSeekDeployModels.Models;
using GalaSoft.MvvmLight.Ioc;
using Modules.ViewModels;
using Modules.Views;
using Torlavex.AI.RAG;
using Torlavex.AppBase;
using Torlavex.AppBase.Pay;
using ChatMainViewModel = DeepSeekDeploy.Controls.Models.OfficeAiMainViewModel;

namespace DeepSeekDeploy
{
    /// <summary>
    /// The start: registers the services and view models, sets up the tray icon and opens the
    /// home window. Started with --uninstall by the uninstaller, it only shows the retention
    /// offer and exits with 1 when the user gives up uninstalling.
    /// </summary>
    public partial class App : Application
    {
        private void App_Startup(object sender, StartupEventArgs e)
        {
            if (e.Args.Contains("--uninstall"))
            {
                AppManager.Current.Payment.OpenCustomGoodsWindow(typeof(UninstallRetentionPage), () => new UninstallRetentionVm(), null, new GoodsWindowSettings() { PageSource = "Uninstall" });
                Shutdown(global::Modules.Config.Config.GiveupUninstall ? 1 : 0);
                return;
            }

            string dataDir = AppManager.Current.DataManager.DataDir;
            Directory.CreateDirectory(dataDir);
            var ioc = SimpleIoc.Default;
            ioc.Register<IRAGService>(() => new RAGFactory().CreateSqliteRAGService(Path.Combine(dataDir, "RAG.db")));
            ioc.Register<IFreeSql>(() => FreeSqlInitializerHelper.Instance.InitializeDatabase());
            ioc.Register<DialogueRepository<Conversation>>();
            ioc.Register<MessageRepository<MessageCollection>>();
            ioc.Register<DataDBCurdHelper>();
            ioc.Register(() => new ObservableCollection<GatherSourceModel>());
            ioc.Register<AsyncTaskQueue>();
            ioc.Register<SendUserMessageViewModel>();
            ioc.Register<AppRightViewModel>();
            ioc.Register<ContentViewModel>();
            ioc.Register<ConversationListViewModel>();
            ioc.Register<ChatMainViewModel>();
            ioc.Register<global::Modules.ViewModels.OfficeAiMainViewModel>();
            ioc.Register<AppLeftViewModel>();
            ioc.Register<AppHeadViewModel>();
            ioc.Register<RepositoryListViewModel>();

            // Made before the tray icon, which takes its tooltip from the main window's title.
            MainWindow = new HomePageView();
            var tray = SingletonNotifyIcon.Instance;
            tray.ExitClose = () => Shutdown();
            tray.AboutUs = () => new AboutUsWindow().Show();
            tray.SetUpDelegate = () => new SetupWindow().Show();
            tray.InitializeNotifyIcon();

            MainWindow.Show();
        }
    }
}
