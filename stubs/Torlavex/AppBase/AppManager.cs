// Stand-in for the vendor framework's application services (Torlavex.AppBase.AppManager).
// Billing, account, A/B tests and analytics are not rebuilt: see AccountManager, PaymentManager,
// ABTestManager and Torlavex.Analysis.AnalysisService.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Torlavex.AppBase.Pay;
using Torlavex.Analysis;
using Torlavex.Models.App;

namespace Torlavex.AppBase
{
    public class AppManager
    {
        public static AppManager Current { get; } = new AppManager();

        public AccountManager Account { get; } = new AccountManager();
        public PaymentManager Payment { get; } = new PaymentManager();
        public ABTestManager ABTest { get; } = new ABTestManager();
        public AnalysisService Analysis { get; } = new AnalysisService();
        public AppInfo AppInfo { get; } = new AppInfo();
        public DataManager DataManager { get; } = new DataManager();

        /// <summary>Opens the data folder (settings, agents, logs) in the system file browser.</summary>
        public void OpenDevWindow()
        {
            Directory.CreateDirectory(DataManager.DataDir);
            Process.Start(new ProcessStartInfo(DataManager.DataDir) { UseShellExecute = true });
        }

        /// <summary>There is no key service here: the answer is an empty secret.</summary>
        public Task<string> GetAliOssAccessSecretKeyAsync(string accessKeyId, string appSecret)
        {
            return Task.FromResult(string.Empty);
        }
    }

    public class AppInfo
    {
        public PublishPlatform Platform { get; set; } = PublishPlatform.DeepSeekDeploy;
    }

    /// <summary>A/B tests are not run: no role is held.</summary>
    public class ABTestManager
    {
        public bool IsRole(string testName, string role)
        {
            return false;
        }
    }
}
