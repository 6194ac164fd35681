/*
 * Wraps one model manager created by AiHubFactory in a lazily built singleton view model. It
 * listens to the manager's notifications and to the download info of the service, the chat client
 * and each model item, and copies the latest download speed into DownloadSpeed. Notifications
 * typed "analysis" are forwarded as ModelDeployment analytics events. InitAsync and
 * UpdateModelsAsync keep IsIniting true while they call the manager. CloseAll stops everything and
 * then re-reads its state. The ManagerEx wrappers turn any exception from a manager call into a
 * false result, so each step of a sequence runs even after an earlier one failed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using AiHub;
using AiHub.Models;
using Torlavex.Analysis.Models;
using Torlavex.AppBase;
using GalaSoft.MvvmLight;

namespace DeepSeekDeploy.Controls.Models
{
    public class ModelVm : ViewModelBase
    {
        /// <summary>
        /// The constructor is private, so the only instance is the one created through Instance.
        /// </summary>
        private ModelVm()
        {
            Manager = AiHubFactory.CreateModelManager();
            Manager.MessageNotify += Manager_MessageNotify;
            Manager.ServiceInfo.PropertyChanged += ServiceInfo_PropertyChanged;
            Manager.ChatClientInfo.PropertyChanged += ChatClientInfo_PropertyChanged;
            Manager.Models.CollectionChanged += Models_CollectionChanged;
        }

        /// <summary>
        /// Handlers are attached to each added ModelItem and detached from each removed one. A
        /// Reset notification carries neither list, so it changes no subscriptions.
        /// </summary>
        private void Models_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems?.Count > 0)
            {
                foreach (ModelItem m in e.NewItems)
                {
                    m.PropertyChanged += Item_PropertyChanged;
                }
            }
            if (e.OldItems?.Count > 0)
            {
                foreach (ModelItem m in e.OldItems)
                {
                    m.PropertyChanged -= Item_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Whichever source last raised DownloadInfo sets DownloadSpeed, so the value shows the
        /// most recent update, not a total.
        /// </summary>
        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DownloadInfo")
            {
                ModelItem info = sender as ModelItem;
                DownloadSpeed = info.DownloadInfo.DownloadSpeed;
            }
        }

        private void ChatClientInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DownloadInfo")
            {
                DownloadSpeed = Manager.ChatClientInfo.DownloadInfo.DownloadSpeed;
            }
        }

        private void ServiceInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DownloadInfo")
            {
                DownloadSpeed = Manager.ServiceInfo.DownloadInfo.DownloadSpeed;
            }
        }

        private void Manager_MessageNotify(object sender, MessageNotifyEventArgs e)
        {
            if (e.MessageType == "analysis")
            {
                var param = new CustomEventParams();
                // Params must be a Dictionary<string, object>; any other type makes the cast
                // throw.
                param.AddRange((Dictionary<string, object>)e.Params);
                AppManager.Current.Analysis.SendEvent(new CustomEventData { EventName = "ModelDeployment", Params = param });
            }
            lock (this)
            {
                if (e.MessageType == "analysis")
                    return;
                if (e.MessageType == "progress")
                    return;
            }
        }

        public async Task UpdateModelsAsync()
        {
            IsIniting = true;
            await ManagerEx.TryUpdateDataAsync(Manager);
            IsIniting = false;
        }

        public async Task InitAsync()
        {
            IsIniting = true;
            // The four steps run in order: update the catalogue, check the chat client, make sure
            // the service is started, then check the service. A failed step returns false, the
            // result is ignored, and the next step still runs.
            await ManagerEx.TryUpdateDataAsync(Manager);
            await ManagerEx.TryCheckChatClientInfoAsync(Manager);
            await ManagerEx.TryEnsureStartServiceAsync(Manager);
            await ManagerEx.TryCheckServiceInfoAsync(Manager);
            IsIniting = false;
        }

        public async Task CloseAll()
        {
            // Work is cancelled and the client closed before the service stops. The checks
            // afterwards refresh the manager's state to show everything stopped, and IsIniting is
            // left unchanged.
            Manager.CancelAll();
            Manager.CloseChatClient();
            await Manager.StopServiceAsync();
            await ManagerEx.TryUpdateDataAsync(Manager);
            await ManagerEx.TryCheckChatClientInfoAsync(Manager);
            await ManagerEx.TryCheckServiceInfoAsync(Manager);
        }

        public void DeleteAll()
        {
            // An exception from any delete is swallowed and skips the folders after it.
            try
            {
                // A missing folder is skipped, so the others are still deleted.
                if (Directory.Exists(Manager.DownloadDir)) Directory.Delete(Manager.DownloadDir, true);
                if (Directory.Exists(Manager.ModelsDir)) Directory.Delete(Manager.ModelsDir, true);
                if (Directory.Exists(Manager.ServiceDir)) Directory.Delete(Manager.ServiceDir, true);
                if (Directory.Exists(Manager.ChatClientDir)) Directory.Delete(Manager.ChatClientDir, true);
            }
            catch { }
        }

        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safe mode builds the instance once, on first access.
        /// </summary>
        public static ModelVm Instance => s_r_instance.Value;
        private static readonly Lazy<ModelVm> s_r_instance = new Lazy<ModelVm>(() => new ModelVm());

        public IModelManager Manager { get; }

        public ProgressCallback ProgressCallback { get; } = new ProgressCallback();

        public ModelItem currentModelItem;

        public ModelItem CurrentModelItem
        {
            get
            {
                return this.currentModelItem;
            }
            set
            {
                if (this.currentModelItem != value)
                {
                    this.currentModelItem = value;
                    this.RaisePropertyChanged(nameof(CurrentModelItem));
                }
            }
        }

        private double downloadSpeed = 0;

        public double DownloadSpeed
        {
            get
            {
                return downloadSpeed;
            }
            set
            {
                if (downloadSpeed != value)
                {
                    downloadSpeed = value;
                    RaisePropertyChanged(nameof(DownloadSpeed));
                }
            }
        }

        /// <summary>
        /// isIniting starts true, so the view reads as initializing until the first InitAsync or
        /// UpdateModelsAsync finishes.
        /// </summary>
        public bool isIniting = true;

        public bool IsIniting
        {
            get
            {
                return isIniting;
            }
            set
            {
                if (isIniting != value)
                {
                    isIniting = value;
                    RaisePropertyChanged(nameof(IsIniting));
                }
            }
        }
    }

    /// <summary>
    /// Each extension awaits one manager call and returns true, or returns false if it throws, so
    /// callers never see the exception.
    /// </summary>
    internal static class ManagerEx
    {
        public static async Task<bool> TryUpdateDataAsync(this IModelManager manager)
        {
            try
            {
                await manager.UpdateDataAsync();
                // The source chosen in the settings window wins over the catalogue's default.
                if (AppManager.Current.DataManager.LocalStore.TryGet<string>("DownloadSourceType", out var source)) manager.DownloadSourceType = source;
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static async Task<bool> TryCheckChatClientInfoAsync(this IModelManager manager)
        {
            try
            {
                await manager.CheckChatClientInfoAsync();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static async Task<bool> TryEnsureStartServiceAsync(this IModelManager manager)
        {
            try
            {
                await manager.EnsureStartServiceAsync();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static async Task<bool> TryCheckServiceInfoAsync(this IModelManager manager)
        {
            try
            {
                await manager.CheckServiceInfoAsync();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
    }
}
