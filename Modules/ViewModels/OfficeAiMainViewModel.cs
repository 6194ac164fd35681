/*
 * Runs the chat window's start-up and routes its upgrade prompts. The constructor hooks static
 * events on the shared Events hub to PayHelper windows, the RAG visibility flag and a model
 * deployment dialog. When the view loads, LoadedAsync refreshes the model list and probes CPU
 * cores, memory and the first GPU off the UI thread. It stores those figures in Config, picks a
 * default model from them, refreshes the message view model and then starts the retrieval service.
 * The hardware probe must finish before the recommendation, because the recommendation reads only
 * Config.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DeepSeekDeploy.Controls.Models;
using DeepSeekDeploy.Event;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Modules.Helpers;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AppBase;
using Modules.Views;
using SharpDX.DXGI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using AiHub.Models;
using Common.Ai;
using DeepSeekDeploy.Analysis;
using Modules.Config;
using System.Management;
using System.Windows.Input;
using System.Windows.Controls;

namespace Modules.ViewModels;

public partial class OfficeAiMainViewModel : GalaSoft.MvvmLight.ObservableObject
{
    /// <summary>
    /// Assigned only at the end of LoadedAsync, so OpenOtherModelWindow run before loading finishes
    /// finds null here and skips the refresh.
    /// </summary>
    public SendUserMessageViewModel SendModel;

    #region RagService

    /// <summary>
    /// Resolved from the IoC container in LoadedAsync; InitMethod must not run before that
    /// assignment.
    /// </summary>
    private IRAGService RAGService { get; set; }

    /// <summary>
    /// 仓储类集合
    /// </summary>
    public ObservableCollection<Repository> Repositorys { get; set; } = [];


    /// <summary>
    /// Awaits service start-up before handing the service to the AiManager singleton, so AiManager
    /// never receives a service whose InitAsync threw.
    /// </summary>
    public async Task InitMethod()
    {
        await RAGService.InitAsync();
        AiManager.Instance.RAGService = RAGService;
    }
    #endregion

    public OfficeAiMainViewModel()
    {
        // Removing before adding keeps each static event at one subscription per handler even if
        // this view model is constructed more than once. The exit retention handler is assigned,
        // so once the chat window exists it is the only one (the home page's is replaced).
        Events.OpenExitVipAction = OpenExitVipActionHandle;

        Events.OpenVipAction -= OpenVipHandle;
        Events.OpenVipAction += OpenVipHandle;

        Events.OpenRagVipAction -= OpenRagVipHandle;
        Events.OpenRagVipAction += OpenRagVipHandle;

        Events.OpenAgentVipAction -= OpenAgentVipHandle;
        Events.OpenAgentVipAction += OpenAgentVipHandle;

        Events.IsShowRagAction -= IsShowRagActionHandle;
        Events.IsShowRagAction += IsShowRagActionHandle;

        Events.OpenOtherModelDialogAction -= OpenOtherModelDialogHandle;
        Events.OpenOtherModelDialogAction += OpenOtherModelDialogHandle;
        // LoadedAsync is async void, so the command returns at its first await and the view does
        // not wait for loading to finish.
        LoadedCommand = new GalaSoft.MvvmLight.Command.RelayCommand(LoadedAsync);
        OpenLogWindowCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OpenLogWindow);
    }

    private bool OpenAgentVipHandle(string source)
    {
        // On the AIDockDeployOfficial_x64 platform the general VIP window opens. Every other
        // platform gets the agent-specific purchase window. The PayHelper result is returned to
        // whoever raised the event.
        if (AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.AIDockDeployOfficial_x64)
        {
            return PayHelper.ShowVipView(source);
        }
        else
        {

            return PayHelper.ShowAgentVipView(source);
        }
    }

    private bool OpenRagVipHandle(string source)
    {
        //每次接收的都是rag功能
        if (AppManager.Current.AppInfo.Platform == Torlavex.Models.App.PublishPlatform.AIDockDeployOfficial_x64)
        {
            return PayHelper.ShowVipView(source);
        }
        else
        {

            return PayHelper.ShowRagVipView(source);
        }

    }

    private bool OpenExitVipActionHandle()
    {
        return PayHelper.OpenExitCloseRetentionWindow();
    }
    

    private void IsShowRagActionHandle(bool isShowRag)
    {
        IsShowRag = isShowRag;
    }

    private bool OpenVipHandle(string source)
    {
        return PayHelper.ShowVipView(source);
    }

    /// <summary>
    /// The dialog's view model gets the RAG preselection flag before it is shown. The chosen
    /// ModelItem is awaited but not used here.
    /// </summary>
    private async void OpenOtherModelDialogHandle(bool isSelectRag)
    {
        await Dialog.Show<DeployModelView>().Initialize<DeployModelViewModel>(v =>
           {
               v.IsSelectRag = isSelectRag;
           }).GetResultAsync<ModelItem>();
    }

    private bool _IsShowRag = false;
    public bool IsShowRag
    {
        get => _IsShowRag;
        set
        {
            // Raises the change notification on every set, even when the value is the same.
            _IsShowRag = value;
            RaisePropertyChanged("IsShowRag");
        }
    }

    public ICommand OpenLogWindowCommand { get; }

    private void OpenLogWindow()
    {
        AppManager.Current.OpenDevWindow();
    }
    #region 硬编码与优化

    /// <summary>
    /// The toolkit generator turns this into OpenOtherModelWindowCommand, which is why the class is
    /// partial.
    /// </summary>
    [CommunityToolkit.Mvvm.Input.RelayCommand]
    private async Task OpenOtherModelWindow()
    {
        AnalysisReportHelper.Report_DownloadOtherModel();
        await Dialog.Show<DeployModelView>().GetResultAsync<ModelItem>();
        // Runs only after the dialog closes, so a model deployed from it appears in the send
        // view's list.
        SendModel?.RefreshList();
    }

    public ICommand LoadedCommand { get; set; }
    public async void LoadedAsync()
    {
        // The order matters: model data first, then the hardware figures, then the recommendation,
        // which reads only the Config values written by the probe.
        await ModelVm.Instance.UpdateModelsAsync();
        await ModelVm.Instance.InitAsync();
        await GetCPUAndMemoryAndGPUInfo();
        GetRecommendedModel();
        // Sizes go out with two decimals and a GB suffix, for example 15.89GB.
        AnalysisReportHelper.Report_ComputerInfo(Config.Config.TotalMemory.ToString("0.00")+"GB",Config.Config.GPUName,Config.Config.GPUMemory.ToString("0.00")+"GB");
        SendModel = SimpleIoc.Default.GetInstance<SendUserMessageViewModel>();
        SendModel.RefreshList();
        SendModel.RefreshListItem();
        RAGService = SimpleIoc.Default.GetInstance<IRAGService>();
        // A failed start of the store is caught here, since nothing could catch it from this async
        // void handler.
        try
        {
            await InitMethod();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Each probe has its own try block, so one failure leaves only that figure at 0 or empty and
    /// reports the section name. The Config writes happen after the await, back on the caller's
    /// context.
    /// </summary>
    async Task GetCPUAndMemoryAndGPUInfo()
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
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor");
                foreach (var item in searcher.Get())
                {
                    // Sums NumberOfCores over every processor row, so a two-socket machine counts
                    // the cores of both.
                    coreCount += int.Parse(item["NumberOfCores"].ToString());
                }
            }
            catch
            {
                AnalysisReportHelper.Report_ComputerInfoError("CPUCore");
            }
            try
            {
               
                using var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");
                foreach (ManagementObject queryObj in searcher.Get())
                {
                    ulong totalMemoryKB = (ulong)queryObj["TotalVisibleMemorySize"];
                    // Integer division by 1024 gives whole MB, then dividing by 1024.0 gives GB.
                    // For example, 16663552 KB becomes 16273 MB, which becomes about 15.89 GB.
                    totalMemory = totalMemoryKB / 1024 / 1024.0; // 转换为GB
                }
            }
            catch
            {
                AnalysisReportHelper.Report_ComputerInfoError("Memory");
            }
            try
            {
                using Factory1 factory = new Factory1();
                using Adapter adapter = factory.GetAdapter(0);
                gpuName = adapter.Description.Description;
                // Only the adapter at index 0 is read. 8589934592 bytes become 8192 MB and then
                // 8.0 GB.
                totalGPUMemory = (long)adapter.Description.DedicatedVideoMemory / (1024 * 1024) / 1024.0; // 转换为 GB
            }
            catch
            {
                AnalysisReportHelper.Report_ComputerInfoError("GPU");
            }
        });


        Config.Config.CPUCore = coreCount;
        Config.Config.TotalMemory = totalMemory;
        Config.Config.GPUMemory = totalGPUMemory;
        Config.Config.GPUName = gpuName;
        // Listeners are notified only after all four values are stored. The loaded flag is set
        // last.
        Config.Config.InvokeComputerInfoChanged();
        Config.Config.IsModelViewModelLoaded = true;
    }

    void GetRecommendedModel()
    {
        try
        {
            // Tiers are checked from largest to smallest. For example, 8 cores, 31.9 GB of memory
            // and 24 GB of GPU memory select DS-R1:32b. The same machine with 16 GB of GPU memory
            // gets DS-R1:14b.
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
                // Memory alone decides this tier. A machine reporting 15.89 GB passes the 15.5 cut
                // whatever its cores or GPU. FirstOrDefault yields null if no model carries the
                // name.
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
    #endregion
}
