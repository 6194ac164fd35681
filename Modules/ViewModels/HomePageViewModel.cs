/*
 * Drives the home page: it loads the model list, reads the machine's CPU cores, memory and GPU,
 * picks a model size to suggest, and runs the one-click download and deploy with up to three
 * tries. LoadedAsync must run first because it stores the window and subscribes to the account and
 * progress events. After that, two inputs drive DownloadState and the button text: changes in the
 * user's VIP status and property changes on ModelVm.Instance.ProgressCallback. The deploy command
 * branches on DownloadState. It either opens the chat window for an installed model, asks whether
 * to cancel a running download or deploy, or starts a new deploy. A new deploy is gated behind the
 * VIP offer for users who are not VIP.
 */
using AiHub;
using AiHub.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeepSeekDeploy.Analysis;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Controls.Toast;
using HandyControl.Tools.Extension;
using Modules.Config;
using Modules.Controls;
using Modules.Enums;
using Modules.Helpers;
using Modules.Views;
using Torlavex.AppBase;
using System;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using DeepSeekDeploy.Event;
using Torlavex.UI;

namespace Modules.ViewModels
{
    public partial class HomePageViewModel : ObservableObject
    {
        /// <summary>
        /// Set only in LoadedAsync and hidden once a chat window opens, so any path that calls
        /// _window.Hide() needs LoadedAsync to have run.
        /// </summary>
        private HomePageView _window;
        [ObservableProperty]
        private DownloadState downloadState = DownloadState.NotDownloaded;
        /// <summary>
        /// Initial button label; ProgressCallback_PropertyChanged and StartDeploy overwrite it with
        /// a percentage label while pulling or downloading.
        /// </summary>
        [ObservableProperty]
        private string downloadButtonContent = "立即部署";

        [ObservableProperty]
        private string appLogoPath = "pack://application:,,,/Modules;component/Images/Icon/logo32px.png";

        [ObservableProperty]
        private string appLogoPath72 = "pack://application:,,,/Modules;component/Images/Icon/logo72px.png";

        /// <summary>
        /// Stays false until GetRecommendedModel has run, whether or not a model was found.
        /// </summary>
        [ObservableProperty]
        private bool modelNameVisibility;

        /// <summary>
        /// Byte total reported by GetTotalDownloadLength for the model being deployed, written
        /// before each deploy try.
        /// </summary>
        [ObservableProperty]
        private long totalLength;

        [ObservableProperty]
        private string downloadSpeed;

        /// <summary>
        /// Order matters: the model list is refreshed before any handler reads it, and the hardware
        /// probe must finish before GetRecommendedModel reads the Config values it fills in.
        /// </summary>
        [RelayCommand]
        public async Task LoadedAsync(HomePageView window)
        {
            _window = window;
            // Runs before the handlers are attached, so the calls to User_Changed and
            // GetRecommendedModel below see the current model list.
            await ModelVm.Instance.UpdateModelsAsync();

            // Removed first, so a second Loaded does not handle each change twice.
            AppManager.Current.Account.UserChanged -= User_Changed;
            AppManager.Current.Account.UserChanged += User_Changed;
            ModelVm.Instance.ProgressCallback.PropertyChanged -= ProgressCallback_PropertyChanged;
            ModelVm.Instance.ProgressCallback.PropertyChanged += ProgressCallback_PropertyChanged;
            // Called once by hand so DownloadState matches the current account before any
            // UserChanged event arrives.
            User_Changed(null,null);
            await GetCPUAndMemoryAndGPUInfo();
            GetRecommendedModel();
            // Memory sizes are sent with two decimals, for example 15.87 becomes "15.87GB".
            AnalysisReportHelper.Report_ComputerInfo(Config.Config.TotalMemory.ToString("0.00") + "GB", Config.Config.GPUName, Config.Config.GPUMemory.ToString("0.00") + "GB");
            // Same remove-then-add pattern as above, so reloading the page leaves exactly one
            // handler; the chat-opening paths detach it again.
            Events.OpenExitVipAction -= OpenExitVipActionHandle;
            Events.OpenExitVipAction += OpenExitVipActionHandle;
        }
        
        /// <summary>
        /// Handler for the exit retention hook; it returns whatever PayHelper reports from showing
        /// the retention window.
        /// </summary>
        bool OpenExitVipActionHandle()
        {
            return PayHelper.OpenExitCloseRetentionWindow();
        }

        /// <summary>
        /// For a VIP user it initialises the model manager and marks the page Downloaded only when
        /// a pulled model, the chat client and the service all exist. For other users it closes
        /// everything and resets to NotDownloaded. Exceptions from either branch are swallowed, so
        /// DownloadState keeps its earlier value when a call fails.
        /// </summary>
        private async void User_Changed(object? sender, EventArgs? e)
        {
            if (AppManager.Current.Account.User.IsVip)
            {
                try
                {
                    await ModelVm.Instance.InitAsync();
                    if (ModelVm.Instance.Manager.Models.Any(m => m.State == ModelPullState.Pulled) && ModelVm.Instance.Manager.ChatClientInfo.IsExists && ModelVm.Instance.Manager.ServiceInfo.IsExists)
                    {
                        // Skips the change while a download, deploy or cancel is in progress, so
                        // an account event does not overwrite the progress shown on the button.
                        if(DownloadState != DownloadState.Downloading && DownloadState != DownloadState.Deploying && DownloadState != DownloadState.Cancelling)
                        {
                            DownloadState = DownloadState.Downloaded;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
            else
            {
                try
                {
                    await ModelVm.Instance.CloseAll();
                    DownloadState = DownloadState.NotDownloaded;
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// A single State change can enter both the Completed block and the later State block. The
        /// later block then sets DownloadState again from the callback's state, right after the
        /// first block set it to Downloaded.
        /// </summary>
        private async void ProgressCallback_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The progress State becoming Completed (set by OneClickDeployAsync once the model is
            // created) means the one-click deploy has finished. The largest pulled model that is
            // not a RAG model is opened in the chat window. The button label only changes while
            // the state is Pulling or Downloading.
            if (e.PropertyName == "State" && ModelVm.Instance.ProgressCallback.State == AiHub.ProgressState.Completed)
            {
                DownloadState = DownloadState.Downloaded;
                AnalysisReportHelper.Report_ModelDownloadComplete(ModelVm.Instance.Manager.DownloadSourceType);
                // Ordered by size descending, so FirstOrDefault returns the largest pulled model
                // that is not a RAG model, or null when none qualifies.
                var openModel = ModelVm.Instance.Manager.Models
                   .OrderByDescending(m => m.Info.Size)
                   .FirstOrDefault(m => m.State == ModelPullState.Pulled && !m.Info.IsRagModel);
                // The chat window is opened on the UI thread because this handler can be raised
                // from the deploy's progress reporting.
                await Torlavex.UI.UIEx.RunOnUI(async () =>
                {
                    await OpenChatWindowHelper.OpenChatWindow(openModel);
                    // Once the chat window is open, the exit retention prompt is no longer hooked,
                    // and the stored flag records that the chat window has been opened.
                    Events.OpenExitVipAction -= OpenExitVipActionHandle;
                    AppManager.Current.DataManager.LocalStore.Set<bool>("OpenedChatWindow", true);
                    _window.Hide();
                });
            }
            // The percentage has one decimal, so a progress value of 42.37 shows as 42.4% after
            // the state label.
            if (e.PropertyName == "ProgressValue")
            {
                if (ModelVm.Instance.ProgressCallback.State == AiHub.ProgressState.Pulling)
                {
                    DownloadButtonContent = "部署中 " + ModelVm.Instance.ProgressCallback.ProgressValue.ToString("0.0") + "%";
                }
                else if (ModelVm.Instance.ProgressCallback.State == AiHub.ProgressState.Downloading)
                {
                    DownloadButtonContent = "下载中 " + ModelVm.Instance.ProgressCallback.ProgressValue.ToString("0.0") + "%";
                }
            }
            if (e.PropertyName == "State")
            {
                // Mirrors the callback state directly, so a cancel or failure reported as
                // NotDownloaded lands here first.
                DownloadState = ModelVm.Instance.ProgressCallback.State;
                if (DownloadState == DownloadState.NotDownloaded)
                {
                    // Same installed check as in User_Changed: a NotDownloaded state from the
                    // callback is lifted back to Downloaded when a model, the chat client and the
                    // service are all present.
                    if (ModelVm.Instance.Manager.Models.Any(m => m.State == ModelPullState.Pulled) && ModelVm.Instance.Manager.ChatClientInfo.IsExists && ModelVm.Instance.Manager.ServiceInfo.IsExists)
                    {
                        DownloadState = DownloadState.Downloaded;
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick a model in a dialog; it only records the choice in CurrentModelItem
        /// and starts nothing.
        /// </summary>
        [RelayCommand]
        private async Task DownloadAsync()
        {
            AnalysisReportHelper.Report_ClickDeploy();
            // The result is null when the dialog closes without a selection, and then nothing
            // changes.
            var model = await HandyControl.Controls.Dialog.Show<ModelView>().GetResultAsync<ModelItem>();
            if (model != null)
            {
                AnalysisReportHelper.Report_ModelDownloadCount(model.Info.Name);
                ModelVm.Instance.CurrentModelItem = model;
            }
        }
        
        /// <summary>
        /// Name of the model the current StartDeploy try is working on. It is cleared when the user
        /// cancels, and the retry loop in StartDeploy reads an empty value as a cancel.
        /// </summary>
        private string currentModelName;

        /// <summary>
        /// States not listed here, such as Cancelling, make a click do nothing beyond the analytics
        /// report.
        /// </summary>
        [RelayCommand]
        private async Task DeployAsync()
        {
              AnalysisReportHelper.Report_ClickDeploy();
              // Opens the chat window on the same model choice that the progress handler makes:
              // the largest pulled model that is not a RAG model.
              if (DownloadState == DownloadState.Downloaded)
              {
                  var openModel = ModelVm.Instance.Manager.Models
                     .OrderByDescending(m => m.Info.Size)
                     .FirstOrDefault(m => m.State == ModelPullState.Pulled && !m.Info.IsRagModel);
                  await OpenChatWindowHelper.OpenChatWindow(openModel);
                  Events.OpenExitVipAction -= OpenExitVipActionHandle;
                  AppManager.Current.DataManager.LocalStore.Set<bool>("OpenedChatWindow", true);
                  _window.Hide();
              }
              else if(DownloadState == DownloadState.Downloading)
              {
                  // The confirm dialog returns true for the cancel choice; any other result keeps
                  // the download running.
                  var res = new ConfirmDialog(Application.Current.MainWindow, "正在下载中，确认取消下载？", "取消下载", "继续下载").ShowDialog();
                  if (!res.Value) return;
                     // Cancel only acts when a download was started in this session, because
                     // currentModelName is set by StartDeploy. Once the dialog is confirmed, the
                     // state is later updated through the progress callback.
                     if (!string.IsNullOrEmpty(currentModelName))
                     {
                         // The one-click operation for this model is cancelled and then all other
                         // manager operations are cancelled too.
                         ModelVm.Instance.Manager.CancelOneClick(currentModelName);
                         ModelVm.Instance.Manager.CancelAll();
                         currentModelName = string.Empty;
                     }
              }
              else if (DownloadState == DownloadState.Deploying)
              {
                  // Unlike the download branch, this one re-initialises the manager after
                  // cancelling and sets DownloadState itself, based on whether a complete install
                  // is still present.
                  var res = new ConfirmDialog(Application.Current.MainWindow, "正在部署中，确认取消部署？", "取消部署", "继续部署").ShowDialog();
                  if (!res.Value) return;
                     if (!string.IsNullOrEmpty(currentModelName))
                     {
                         ModelVm.Instance.Manager.CancelOneClick(currentModelName);
                         ModelVm.Instance.Manager.CancelAll();
                         currentModelName = string.Empty;
                         await ModelVm.Instance.InitAsync();
                         if (ModelVm.Instance.Manager.Models.Any(m => m.State == ModelPullState.Pulled) && ModelVm.Instance.Manager.ChatClientInfo.IsExists && ModelVm.Instance.Manager.ServiceInfo.IsExists)
                         {
                             DownloadState = DownloadState.Downloaded;
                         }
                         else
                         {
                             DownloadState = DownloadState.NotDownloaded;
                         }
                     }
              }
              else if(DownloadState == DownloadState.NotDownloaded)
              {
                    // CurrentModelItem comes from GetRecommendedModel or the model dialog. It is
                    // null if no model name matched there, and then nothing is deployed.
                    if (ModelVm.Instance.CurrentModelItem == null) return;
                    AnalysisReportHelper.Report_ModelDownloadCount(ModelVm.Instance.CurrentModelItem.Info.Name);
                  await StartDeploy(ModelVm.Instance.CurrentModelItem);
              }
        }

        [RelayCommand]
        private void OpenVipWindow()
        {
            // The string passed is a source label for the VIP view, telling the view which button
            // opened it.
            PayHelper.ShowVipView("主页点击VIP按钮");
        }

        [RelayCommand]
        private void OpenAIPracticalGuide()
        {
            try
            {
                // Users who are not VIP get the VIP offer in place of the guide page.
                if (!AppManager.Current.Account.User.IsVip)
                {
                    PayHelper.ShowVipView("AI实战指南");
                    return;
                }
                // The page opens through the shell only on Windows; on other platforms the command
                // does nothing for a VIP user.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = "https://software.example/ds_instructions/index.html",
                        UseShellExecute = true
                    });
                }
            }
            catch (Exception ex)
            {

            }
        }

        [RelayCommand]
        private void OpenAboutUs()
        {
            new DeepSeekDeploy.Controls.Views.MenuWindow.AboutUsWindow().ShowDialog();
        }

        [RelayCommand]
        private void OpenInvoicing()
        {
            new DeepSeekDeploy.Controls.Views.MenuWindow.InvoicingWindow().ShowDialog();
        }

        [RelayCommand]
        private void OpenContactUs()
        {
            new DeepSeekDeploy.Controls.Views.MenuWindow.ContactUsWindow().ShowDialog();
        }

        [RelayCommand]
        private void OpenLogWindow()
        {
            // The dev window is opened through the UI dispatcher helper, so the command works from
            // any thread.
            UIEx.RunOnUI(AppManager.Current.OpenDevWindow);
        }

        [RelayCommand]
        private void OpenSetup()
        {
            new DeepSeekDeploy.Controls.Views.MenuWindow.SetupWindow().ShowDialog();
        }

        /// <summary>
        /// Users who are not VIP first pass through the VIP offer, in a form chosen by an A/B role.
        /// If they decline, either nothing happens or the chat window opens, depending on a second
        /// A/B role. Accepting the offer, or already being VIP, falls through to the deploy.
        /// </summary>
        Task StartDeploy(ModelItem model)
        {
            if (!AppManager.Current.Account.User.IsVip)
            {
                // In role "a" a download progress dialog is shown before the VIP offer. Closing it
                // without confirming reports the close and skips the deploy.
                if (AppManager.Current.ABTest.IsRole("OpenDownloadTimeWindowTest_20251225", "a"))
                {
                    if (new DownloadProgressView(Application.Current.MainWindow).ShowDialog().Value)
                    {
                        // Cached pay orders are cleared before the VIP view opens; the same order
                        // appears in the other A/B branch.
                        AppManager.Current.Payment.ClearCachePayOrders();
                        bool a = PayHelper.ShowVipView("点击部署弹出", true);
                        // If ShowVipView returns true, control leaves this block and reaches the
                        // deploy in Task.Run below.
                        if (!a)
                        {
                            if (AppManager.Current.ABTest.IsRole("IsOpenChatWindowTest_20251225", "a"))
                            {
                                var openModel = ModelVm.Instance.Manager.Models
                                   .OrderByDescending(m => m.Info.Size)
                                   .FirstOrDefault(m => m.State == ModelPullState.Pulled && !m.Info.IsRagModel);
                                // The chat window is started without blocking the UI thread that
                                // its continuations need. The steps after it hide the home window
                                // and record "OpenedChatWindow" so the retention prompt is no
                                // longer hooked.
                                _ = OpenChatWindowHelper.OpenChatWindow(openModel);
                                Events.OpenExitVipAction -= OpenExitVipActionHandle;
                                _window.Hide();
                                AppManager.Current.DataManager.LocalStore.Set<bool>("OpenedChatWindow", true);
                                return Task.CompletedTask;
                            }
                            return Task.CompletedTask;
                        }
                    }
                    else
                    {
                        AnalysisReportHelper.Report_CloseDownloadDialog();
                        return Task.CompletedTask;
                    }
                }
                else
                {
                    AppManager.Current.Payment.ClearCachePayOrders();
                    // Without the dialog role, the VIP view is shown at once with the same source
                    // label as the other branch.
                    bool result = PayHelper.ShowVipView("点击部署弹出");
                    if (!result)
                    {
                        
                        if (AppManager.Current.ABTest.IsRole("IsOpenChatWindowTest_20251225", "a")) // 需求新增逻辑：如果用户关了充值弹窗，立即打开聊天窗口
                        {
                            var openModel = ModelVm.Instance.Manager.Models
                               .OrderByDescending(m => m.Info.Size)
                               .FirstOrDefault(m => m.State == ModelPullState.Pulled && !m.Info.IsRagModel);
                            _ = OpenChatWindowHelper.OpenChatWindow(openModel);
                            Events.OpenExitVipAction -= OpenExitVipActionHandle;
                            _window.Hide();
                            AppManager.Current.DataManager.LocalStore.Set<bool>("OpenedChatWindow", true);
                            return Task.CompletedTask;
                        }
                        
                        return Task.CompletedTask;
                    }
                }
            }
            // The returned task finishes once Dispatcher.Invoke has run the async lambda up to its
            // first await. The rest of the deploy continues on the UI thread, and callers see its
            // progress only through ProgressCallback and DownloadState.
            return Task.Run(() =>
            {
                AnalysisReportHelper.Report_ModelStartDownload(ModelVm.Instance.Manager.DownloadSourceType, model.Info.Name);
                // The retry loop runs on the UI thread because it sets bound properties
                // (DownloadState, DownloadButtonContent, TotalLength) between awaits.
                Application.Current.Dispatcher.Invoke(async () =>
                {
                    // Up to three tries. A try that returns normally breaks out at once, a failure
                    // shows a toast and tries again, and a cancelled deploy stops the loop.
                    for (int i = 0; i < 3; i++)
                    {
                        // 第三次尝试直接腾讯云部署
                        if (i == 2)
                        {
                            ModelVm.Instance.Manager.DownloadSourceType = "Tencent";
                        }
                        try
                        {
                            // Each try resets the state and label, so the button shows 0% again
                            // after a failed try.
                            DownloadState = DownloadState.Downloading;
                            this.DownloadButtonContent = "下载中 0%";
                            {
                                string modelName = model.Info.Name;
                                currentModelName = modelName;
                                // The total is fetched before the deploy starts, so TotalLength
                                // shows the size of the model now being fetched.
                                TotalLength = await ModelVm.Instance.Manager.GetTotalDownloadLength(modelName);
                                // Progress and the final Completed state reach the page through
                                // ProgressCallback, which is where the chat window is opened.
                                await ModelVm.Instance.Manager.OneClickDeployAsync(modelName, ModelVm.Instance.ProgressCallback);
                            }
                        }
                        catch (Exception ex)
                        {
                            AppManager.Current.Analysis.SendExceptionEvent(ex);
                            DownloadState = DownloadState.NotDownloaded;
                            // A deploy the user cancelled (its name is cleared) is not tried again.
                            if (string.IsNullOrEmpty(currentModelName))
                            {
                                break;
                            }
                            ToastView.Show("部署失败：" + ex.Message, DeepSeekDeploy.Controls.Enums.ToastIcons.Error);
                            continue;
                        }

                        // Reached only when OneClickDeployAsync returned without throwing, so a
                        // successful try ends the loop.
                        break;
                    }
                });
            });
        }

        /// <summary>
        /// The three probes run on a worker thread, and each has its own try, so one failure leaves
        /// only its own value at 0 or empty. With zero memory and cores, GetRecommendedModel falls
        /// to its last branch.
        /// </summary>
        private async Task GetCPUAndMemoryAndGPUInfo()
        {
            AnalysisReportHelper.Report_PreperGetComputerInfo();
            int coreCount = 0;
            double totalMemory = 0;
            double totalGPUMemory = 0;
            string gpuName = string.Empty;
            await Task.Run(() =>
            {
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
                    {
                        foreach (var item in searcher.Get())
                        {
                            // Cores are summed over every Win32_Processor row, so a machine with
                            // two 8-core processors reports 16.
                            coreCount += int.Parse(item["NumberOfCores"].ToString());
                        }
                    }
                }
                catch
                {
                    AnalysisReportHelper.Report_ComputerInfoError("CPUCore");
                }
                try
                {
                    using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem"))
                    {
                        foreach (var obj in searcher.Get())
                        {
                            var mem = (ulong)(obj["TotalVisibleMemorySize"]);
                            // TotalVisibleMemorySize is in kilobytes. Integer division gives
                            // megabytes, then floating division gives gigabytes: 16777216 KB
                            // becomes 16384, then 16.0.
                            totalMemory = mem / 1024 / 1024.0;
                        }
                    }
                }
                catch
                {
                    AnalysisReportHelper.Report_ComputerInfoError("Memory");
                }
                try
                {
                    using var factory = new SharpDX.DXGI.Factory1();
                    // Only the first adapter that DXGI lists is read; its name and dedicated
                    // memory become the reported GPU.
                    using var adapter = factory.GetAdapter(0);
                    gpuName = adapter.Description.Description;
                    // Bytes are turned into whole megabytes, then into gigabytes as a double:
                    // 8589934592 bytes becomes 8192, then 8.0.
                    totalGPUMemory = (long)(adapter.Description.DedicatedVideoMemory / 1024 / 1024) / 1024.0;
                }
                catch
                {
                    AnalysisReportHelper.Report_ComputerInfoError("GPU");
                }
            });
            // These writes run after the await, back on the caller's context. The change event is
            // raised only once all four values are set.
            Config.Config.CPUCore = coreCount;
            Config.Config.TotalMemory = totalMemory;
            Config.Config.GPUMemory = totalGPUMemory;
            Config.Config.GPUName = gpuName;
            Config.Config.InvokeComputerInfoChanged();
            // Set last, after the change event, so this flag turns true only after the values are
            // stored.
            Config.Config.IsModelViewModelLoaded = true;
        }


        /// <summary>
        /// Picks a default model name from the hardware figures stored by
        /// GetCPUAndMemoryAndGPUInfo. If no model in the list has that exact name, CurrentModelItem
        /// becomes null and the NotDownloaded deploy branch returns early.
        /// </summary>
        private void GetRecommendedModel()
        {
            try
            {
                try
                {

                    // The branches are tried top down, so the strictest one comes first. For
                    // example, 8 cores, 31.8 GB of memory and 12 GB of GPU memory fail the first
                    // two GPU limits and get the 7b name, because 31.8 is above 15.5.
                    if (Config.Config.CPUCore >= 8 && Config.Config.TotalMemory > 31.5 && Config.Config.GPUMemory > 23.5)
                    {
                        ModelVm.Instance.CurrentModelItem = ModelVm.Instance.Manager.Models.FirstOrDefault(m => m.Info.Name == "DS-R1:32b");
                    }
                    else if (Config.Config.CPUCore >= 8 && Config.Config.TotalMemory > 31.5 && Config.Config.GPUMemory > 15.5)
                    {
                        ModelVm.Instance.CurrentModelItem = ModelVm.Instance.Manager.Models.FirstOrDefault(m => m.Info.Name == "DS-R1:14b");
                    }
                    else if (Config.Config.TotalMemory > 15.5)
                    {
                        // The two lower tiers look only at system memory, not at cores or GPU
                        // memory.
                        ModelVm.Instance.CurrentModelItem = ModelVm.Instance.Manager.Models.FirstOrDefault(m => m.Info.Name == "DS-R1:7b");
                    }
                    else
                    {
                        ModelVm.Instance.CurrentModelItem = ModelVm.Instance.Manager.Models.FirstOrDefault(m => m.Info.Name == "DS-R1:1.5b");
                    }

                }
                catch
                {
                }
            }
            finally
            {
                // Runs even when the lookup throws, so the model name area always becomes visible.
                this.ModelNameVisibility = true;
            }
        }
    }
}
