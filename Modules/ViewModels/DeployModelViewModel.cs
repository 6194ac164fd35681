/*
 * Runs a model-deployment dialog. It reads the machine's CPU, memory and GPU figures from
 * Config.Config and picks a size ceiling from them. It then lists the shared
 * ModelVm.Instance.Manager models, flagging those at or under the ceiling as recommended, and
 * choosing a group refilters the list against that same ceiling. An item's button either cancels a
 * running deployment, starts a new one after a VIP check with up to three attempts, or, for an
 * installed item, returns it as the dialog result. Progress from ModelVm.Instance.ProgressCallback
 * becomes button text and the state of ModelVm.Instance.CurrentModelItem, and Loaded must run
 * before the lists or the listener exist.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AiHub;
using AiHub.Models;
using DeepSeekDeploy.Analysis;
using DeepSeekDeploy.Controls;
using DeepSeekDeploy.Controls.Enums;
using DeepSeekDeploy.Controls.Helpers;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Controls.Toast;
using DeepSeekDeploy.Resources.Helper;
using HandyControl.Tools.Extension;
using Modules.Config;
using Modules.Helpers;
using Torlavex.AppBase;
using Torlavex.AppBase.Account;
using Torlavex.UI.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DeepSeekDeployModels.Helper;

namespace Modules.ViewModels
{
    public partial class DeployModelViewModel : ObservableObject, IDialogResultable<ModelItem>
    {
        [ObservableProperty]
        private ObservableCollection<ModelItem> models;
        [ObservableProperty]
        private ObservableCollection<string> groups;
        [ObservableProperty]
        private string currentSelectGroup;
        [ObservableProperty]
        private string cPUCore;
        [ObservableProperty]
        private string totalMemory;
        [ObservableProperty]
        private string gPUMemory;

        [ObservableProperty]
        private long totalLength = 0;
        /// <summary>
        /// The progress handler and StartDeploy both overwrite this text, so it shows the latest
        /// download or deploy percentage.
        /// </summary>
        [ObservableProperty]
        private string downloadButtonContent = "立即部署";
        /// <summary>
        /// Only Config_ComputerInfoChanged reads this, so it must be set before Loaded to have any
        /// effect.
        /// </summary>
        [ObservableProperty]
        private bool isSelectRag = false;

        /// <summary>
        /// DownloadItem sets this only when an installed item is pressed; cancelling and deploying
        /// leave it untouched.
        /// </summary>
        public ModelItem Result { get; set; }
        public Action CloseAction { get; set; }

        /// <summary>
        /// Ceiling compared against Info.Size in every filter. It stays 0 until
        /// Config_ComputerInfoChanged first runs, so until then only items with a size of 0 or less
        /// count as fitting.
        /// </summary>
        private long size = 0;

        /// <summary>
        /// 已加载
        /// </summary>
        [RelayCommand]
        private void Loaded()
        {
            // The flag is static, so only the first view model ever loaded subscribes to
            // ComputerInfoChanged. Later instances fill their lists by calling the handler once
            // directly and get no later change events.
            if (!Config.Config.IsModelViewModelLoaded)
            {
                Config.Config.IsModelViewModelLoaded = true;
                Config.Config.ComputerInfoChanged += Config_ComputerInfoChanged;
            }
            else
            {
                Config_ComputerInfoChanged();
            }

            // Progress events drive both the button text and the state of
            // ModelVm.Instance.CurrentModelItem. Only the latest loaded view model listens, and it
            // goes on listening after its dialog closes, so the item's state stays current.
            if (s_progressListener != null)
            {
                ModelVm.Instance.ProgressCallback.PropertyChanged -= s_progressListener.ProgressCallback_PropertyChanged;
            }
            s_progressListener = this;
            ModelVm.Instance.ProgressCallback.PropertyChanged += ProgressCallback_PropertyChanged;
        }

        private static DeployModelViewModel s_progressListener;

        private void ProgressCallback_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Value changes only update the text while Pulling or Downloading. With the 0.0
            // format, 42.37 shows as 42.4%.
            if (e.PropertyName == nameof(ModelVm.Instance.ProgressCallback.ProgressValue))
            {
                if (ModelVm.Instance.ProgressCallback.State == ProgressState.Pulling)
                {
                    DownloadButtonContent = $"部署中 {ModelVm.Instance.ProgressCallback.ProgressValue:0.0}%";
                }
                else if (ModelVm.Instance.ProgressCallback.State == ProgressState.Downloading)
                {
                    DownloadButtonContent = $"下载中 {ModelVm.Instance.ProgressCallback.ProgressValue:0.0}%";
                }
            }

            // Downloading and Pulling both map to InProgress. Any state not listed falls to
            // NotInstalled, the same as Idle.
            if (e.PropertyName == nameof(ModelVm.Instance.ProgressCallback.State))
            {
                if (ModelVm.Instance.ProgressCallback.State == ProgressState.Downloading || ModelVm.Instance.ProgressCallback.State == ProgressState.Pulling)
                {
                    ModelVm.Instance.CurrentModelItem.State = ModelPullState.InProgress;
                }
                else if (ModelVm.Instance.ProgressCallback.State == ProgressState.Done)
                {
                    ModelVm.Instance.CurrentModelItem.State = ModelPullState.Installed;
                }
                else if (ModelVm.Instance.ProgressCallback.State == ProgressState.Idle)
                {
                    ModelVm.Instance.CurrentModelItem.State = ModelPullState.NotInstalled;
                }
                else if (ModelVm.Instance.ProgressCallback.State == ProgressState.Failed)
                {
                    ModelVm.Instance.CurrentModelItem.State = ModelPullState.Failed;
                }
                else
                {
                    ModelVm.Instance.CurrentModelItem.State = ModelPullState.NotInstalled;
                }
            }
        }

        private void Config_ComputerInfoChanged()
        {
            CPUCore = Config.Config.CPUCore.ToString();
            TotalMemory = Math.Round(Config.Config.TotalMemory, 0).ToString() + "GB";
            GPUMemory = Config.Config.GPUMemory.ToString("0.00") + "GB";

            // Tiers are checked top down. For example, 8 cores, 32 GB RAM and 24 GB GPU take the
            // first branch, while 4 cores with 16 GB RAM reach the third, because cores and GPU
            // matter only in the first two. A RAM figure of 31.4 misses the 31.5 threshold that
            // 31.6 passes.
            if (Config.Config.CPUCore >= 8 && Config.Config.TotalMemory > 31.5 && Config.Config.GPUMemory > 23.5)
            {
                Models = GetRecommendModels(19851336288);
                size = 19851336288;
            }
            else if (Config.Config.CPUCore >= 8 && Config.Config.TotalMemory > 31.5 && Config.Config.GPUMemory > 15.5)
            {
                Models = GetRecommendModels(8988110688);
                size = 8988110688;
            }
            else if (Config.Config.TotalMemory > 15.5)
            {
                Models = GetRecommendModels(4683073952);
                size = 4683073952;
            }
            else
            {
                Models = GetRecommendModels(1117320512);
                size = 1117320512;
            }

            // Groups keep the order they are first seen in, with the all-groups entry inserted at
            // index 0, so FirstOrDefault in the else branch selects it.
            Groups = new ObservableCollection<string>(Models.Select(m => m.Info.Group).Distinct());
            Groups.Insert(0, "全部");

                if (IsSelectRag)
                {
                    // If no Rag-Model group exists, this is null and the filter below keeps only
                    // items whose group is null.
                    CurrentSelectGroup = Groups.FirstOrDefault(x => x.Equals("Rag-Model"));
                    var models_with_group = new ObservableCollection<ModelItem>(Models.Where(m => m.Info.Group == CurrentSelectGroup));
                    // This is a lazy query, so the foreach and the later Concat each run it again
                    // over models_with_group.
                    var recommendedModels = models_with_group.Where(m => m.Info.Size <= size).OrderByDescending(m => m.Info.Size);
                    foreach (var model in recommendedModels)
                    {
                        model.IsRecommend = true;
                        continue;
                    }

                    var otherModels = models_with_group.Where(m => m.Info.Size > size);
                    var combinedModels = recommendedModels.Concat(otherModels);

                    Models = new ObservableCollection<ModelItem>(combinedModels);
                }
                else
                {
                    CurrentSelectGroup = Groups.FirstOrDefault();
                }
        }

        [RelayCommand]
        private void Close()
        {
            CloseAction?.Invoke();
        }

        [RelayCommand]
        private async Task DownloadItem(ModelItem item)
        {
            // Pressing a running or paused item cancels that model and then everything the manager
            // is doing.
            if (item.State == ModelPullState.InProgress || item.State == ModelPullState.Paused)
            {
                ModelVm.Instance.Manager.CancelOneClick(item.Info.Name);
                ModelVm.Instance.Manager.CancelAll();
                return;
            }

            // Failed models elsewhere in the manager also block a new deployment, not just
            // pending, running or paused ones.
            if (item.State == ModelPullState.NotInstalled)
            {
                // 检查是否有其他模型正在下载或已暂停，如果有则阻止操作
                var hasOtherDownloadingModel = ModelVm.Instance.Manager.Models.Any(x => x.State == ModelPullState.Pending) ||
                                             ModelVm.Instance.Manager.Models.Any(x => x.State == ModelPullState.InProgress) ||
                                             ModelVm.Instance.Manager.Models.Any(x => x.State == ModelPullState.Paused) ||
                                             ModelVm.Instance.Manager.Models.Any(x => x.State == ModelPullState.Failed);

                if (hasOtherDownloadingModel)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "请关闭其他正在下载中的模型，再进行操作", "");
                    return;
                }

                ModelVm.Instance.CurrentModelItem = item;
                // The item is marked Pending before the payment check. StartDeploy sets it back to
                // NotInstalled if the user declines.
                ModelVm.Instance.CurrentModelItem.State = ModelPullState.Pending;

                await StartDeploy(ModelVm.Instance.CurrentModelItem);
                return;
            }

            // A Pending or Failed item matches no branch, so pressing it does nothing.
            if (item.State == ModelPullState.Installed)
            {
                Result = item;
                CloseAction?.Invoke();
            }
        }

        private Task StartDeploy(ModelItem model)
        {
            // A non-VIP user sees the VIP view. If ShowVipView returns false, the Pending mark set
            // by DownloadItem is undone and nothing downloads.
            if (!AppManager.Current.Account.User.IsVip)
            {
                AppManager.Current.Payment.ClearCachePayOrders();
                if (!PayHelper.ShowVipView("聊天页面点击部署弹出"))
                {
                    ModelVm.Instance.CurrentModelItem.State = ModelPullState.NotInstalled;
                    return Task.CompletedTask;
                }
            }

            return Task.Run(() =>
            {
                AnalysisReportHelper.Report_ModelStartDownload(ModelVm.Instance.Manager.DownloadSourceType, model.Info.Name);

                Application.Current.Dispatcher.Invoke(async () =>
                {
                    // Each attempt catches its own exception. A successful deploy breaks out, so
                    // at most three attempts run.
                    for (int retryCount = 0; retryCount < 3; retryCount++)
                    {
                        // The third attempt (retryCount 2) switches the manager's download source
                        // before trying again, and the source stays switched afterwards.
                        if (retryCount == 2)     //换下载地址，代码写死的，只能先这样
                        {
                            ModelVm.Instance.Manager.DownloadSourceType = "Tencent";
                        }

                        try
                        {
                            var modelName = model.Info.Name;
                            DownloadButtonContent = "下载中 0%";
                            await ModelVm.Instance.Manager.GetTotalDownloadLength(modelName);

                            await ModelVm.Instance.Manager.OneClickDeployAsync(modelName, ModelVm.Instance.ProgressCallback);
                            break;     // 下载成功后跳出循环
                        }
                        catch (Exception ex)
                        {
                            AppManager.Current.Analysis.SendExceptionEvent(ex);
                            // This runs on every failed attempt, so three failures show three
                            // error toasts and leave the item NotInstalled.
                            ModelVm.Instance.CurrentModelItem.State = ModelPullState.NotInstalled;
                            var tip = $"部署失败：{ex.Message}";
                            ToastView.Show(tip, ToastIcons.Error);
                        }
                    }
                });
            });
        }

        [RelayCommand]
        private void GroupChanged(SelectionChangedEventArgs args)
        {

            // This reads the first newly selected item. An event with nothing added, as when the
            // group list is replaced or the selection set to null, changes nothing.
            if (args.AddedItems.Count == 0) return;
            var group = args.AddedItems[0] as string;
            // A null pick or the all-groups entry rebuilds the full recommended list from the
            // manager using the stored ceiling.
            if (group == null || group == "全部")
            {
                Models = GetRecommendModels(size);
            }
            else
            {
                // This filters the manager's full list, not the current Models, so switching
                // groups after a RAG-only filter still finds every group's items.
                var models_with_group = new ObservableCollection<ModelItem>(ModelVm.Instance.Manager.Models.Where(m => m.Info.Group == group));
                var recommendedModels = models_with_group.Where(m => m.Info.Size <= size).OrderByDescending(m => m.Info.Size);
                foreach (var model in recommendedModels)
                {
                    model.IsRecommend = true;
                    continue;
                }

                var otherModels = models_with_group.Where(m => m.Info.Size > size);
                var combinedModels = recommendedModels.Concat(otherModels);

                // 将集合转换为ObservableCollection
                Models = new ObservableCollection<ModelItem>(combinedModels);
            }
        }

        [RelayCommand]
        private async Task OpenChatBoxAsync(ModelItem item)
        {
            await OpenChatWindowHelper.OpenChatWindow(item);
        }

        /// <summary>
        /// The parameter shadows the size field. Config_ComputerInfoChanged passes each tier's
        /// value here before storing it in the field.
        /// </summary>
        private ObservableCollection<ModelItem> GetRecommendModels(long size)
        {
            if (ModelVm.Instance.Manager.Models.Count > 0)
            {
                // 过滤出不超过指定大小的模型，按大小降序后再按分组排序
                var recommendedModels = ModelVm.Instance.Manager.Models.Where(m => m.Info.Size <= size).OrderByDescending(m => m.Info.Size).OrderBy(m => m.Info.Group);
                foreach (var model in recommendedModels)
                {
                    model.IsRecommend = true;
                    continue;
                }

                // Oversized models keep the manager's order and always follow every fitting model.
                var otherModels = ModelVm.Instance.Manager.Models.Where(m => m.Info.Size > size);
                var combinedModels = recommendedModels.Concat(otherModels);

                // Models holds at least one item here, so firstModel is never null. It is the
                // largest fitting model of any group, or the first oversized model if none fits.
                var firstModel = recommendedModels.OrderByDescending(m => m.Info.Size).FirstOrDefault() ?? combinedModels.FirstOrDefault();
                firstModel.IsMostRecommend = true;

                return new ObservableCollection<ModelItem>(combinedModels);
            }
            // An empty manager list yields an empty collection, and Config_ComputerInfoChanged
            // then gets only the all-groups entry.
            return new ObservableCollection<ModelItem>();
        }
    }
}
