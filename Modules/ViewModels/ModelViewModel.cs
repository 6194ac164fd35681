/*
 * Lists models for a picker dialog, ordered by what this machine can run. On load it reads
 * hardware figures from the shared static Config, picks a size limit from them and builds the
 * list, while choosing a group rebuilds it from the same source list with the stored limit. Models
 * at or under the limit are flagged recommended and come first, and larger ones follow. Closing or
 * downloading hands the chosen item back through Result before CloseAction runs.
 */
using AiHub.Helpers;
using AiHub.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Modules.Config;
using System;
using DeepSeekDeploy.Controls.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using HandyControl.Tools.Extension;
using Modules.Helpers;
using System.Windows.Controls;
using DeepSeekDeploy.Controls.Helpers;

namespace Modules.ViewModels
{
    public partial class ModelViewModel:ObservableObject, IDialogResultable<ModelItem>
    {
        public ModelViewModel()
        {


        }

        /// <summary>
        /// Set by Close just before CloseAction runs, so the dialog's caller can read the chosen
        /// item.
        /// </summary>
        public ModelItem Result { get; set; }

        public Action CloseAction { get; set; }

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

        [RelayCommand]
        private void Loaded()
        {
            // The flag lives in static Config, so only the first load across all instances
            // subscribes to hardware-info updates, and on that load the list is built only when
            // the event fires. Later loads read the figures already in Config straight away.
            if (!Modules.Config.Config.IsModelViewModelLoaded)
            {
                Modules.Config.Config.IsModelViewModelLoaded = true;
                Modules.Config.Config.ComputerInfoChanged += Config_ComputerInfoChanged;
            }
            else
            {
                Config_ComputerInfoChanged();
            }
        }

        private void Config_ComputerInfoChanged()
        {
            CPUCore = Modules.Config.Config.CPUCore.ToString();
            TotalMemory = Math.Round(Modules.Config.Config.TotalMemory, 0).ToString() + "GB";
            GPUMemory = Modules.Config.Config.GPUMemory.ToString("0.00") + "GB";

            // Tiers are tested from strictest down and the first match wins: 8 cores, 32 GB RAM
            // and 16 GB GPU memory fail the first test (GPU must exceed 23.5) and pass the second,
            // while 4 cores with 16 GB RAM fall to the third.
            if (Modules.Config.Config.CPUCore >= 8 && Modules.Config.Config.TotalMemory > 31.5 && Modules.Config.Config.GPUMemory > 23.5)
            {
                Models = GetRecommendModels(19851336288);
                size = 19851336288;
            }
            else if (Modules.Config.Config.CPUCore >= 8 && Modules.Config.Config.TotalMemory > 31.5 && Modules.Config.Config.GPUMemory > 15.5)
            {
                Models = GetRecommendModels(8988110688);
                size = 8988110688;
            }
            else if (Modules.Config.Config.TotalMemory > 15.5)
            {
                Models = GetRecommendModels(4683073952);
                size = 4683073952;
            }
            else
            {
                Models = GetRecommendModels(1117320512);
                size = 1117320512;
            }

            // Groups come from the models actually listed, in first-seen order, with the
            // all-groups entry put at index 0 and selected.
            Groups = new ObservableCollection<string>(Models.Select(m => m.Info.Group).Distinct());

            Groups.Insert(0, "全部");
            CurrentSelectGroup = Groups.FirstOrDefault();
        }


        /// <summary>
        /// Tier size limit that GroupChanged reuses; until Config_ComputerInfoChanged sets it, it
        /// is 0, and no model of positive size counts as recommended.
        /// </summary>
        private long size = 0;

        [RelayCommand]
        private void Close(ModelItem item)
        {
            Result = item;

            CloseAction?.Invoke();

        }

        [RelayCommand]
        private void DownloadItem(ModelItem item)
        {
            // Downloading goes through Close, so it also ends the dialog with that item as Result.
            Close(item);
        }
        [RelayCommand]
        private void GroupChanged(SelectionChangedEventArgs args)
        {
            // Only the first added item is read; an event with nothing added, as when the
            // selection is cleared, changes nothing.
            if (args.AddedItems.Count == 0) return;
            var groupName = args.AddedItems[0] as string;
            if(groupName == null || groupName == "全部"){
                // The all-groups entry, or an added item that is not a string, restores the full
                // tiered list.
                Models = GetRecommendModels(size);
            }
            else{

                ObservableCollection<ModelItem> list = new ObservableCollection<ModelItem>(DeepSeekDeploy.Controls.Models.ModelVm.Instance.Manager.Models.Where(m=>m.Info.Group == groupName));
                // Within one group, models at or under the limit come first, largest first, then
                // the larger ones in source order.
                var recommendModels = list.Where(m=>m.Info.Size<=size).OrderByDescending(m=>m.Info.Size);
                foreach (var item in recommendModels)
                {
                    item.IsRecommend = true;
                }
                var models =  list.Where(m=>m.Info.Size >size);
                var resultModels = recommendModels.Concat(models);

                Models = new ObservableCollection<ModelItem>(resultModels) ;
            }
        }


        [RelayCommand]
        private async Task OpenChatBoxAsync(ModelItem item)
        {
            await OpenChatWindowHelper.OpenChatWindow(item);
        }


        /// <summary>
        /// 获取推荐模型
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        private ObservableCollection<ModelItem> GetRecommendModels(long size)
        {
            // An empty source returns early, before the most-recommended lookup, which needs at
            // least one item.
            if (DeepSeekDeploy.Controls.Models.ModelVm.Instance.Manager.Models.Count <= 0)
            {
                return new ObservableCollection<ModelItem>();
            }

            // OrderBy is a stable sort, so group becomes the main key and the earlier size order
            // survives inside each group: sizes 8 and 4 in group B and 6 in group A come out as
            // A6, B8, B4.
            var recommendModels = DeepSeekDeploy.Controls.Models.ModelVm.Instance.Manager.Models.Where(m => m.Info.Size <= size).OrderByDescending(m => m.Info.Size).OrderBy(m => m.Info.Group);

            foreach (var item in recommendModels)
            {
                item.IsRecommend = true;
            }

            var models = DeepSeekDeploy.Controls.Models.ModelVm.Instance.Manager.Models.Where(m => m.Info.Size > size);

            var resultModels = recommendModels.Concat(models);
            // The largest model that fits gets the flag, whatever its group; with no model under
            // the limit, the first larger model gets it instead.
            ModelItem mostModel = recommendModels.OrderByDescending(m => m.Info.Size).FirstOrDefault() ?? resultModels.FirstOrDefault();
            mostModel.IsMostRecommend = true;
            return new ObservableCollection<ModelItem>(resultModels);
        }


    }
}
