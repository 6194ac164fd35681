/*
 * Backs a dialog for creating a custom agent: four bound properties feed a save command, and
 * whether that command is enabled follows the three required text fields. Save builds the
 * AgentItem exposed as Result, while Cancel sets Result to null, and both then call CloseAction,
 * so the host can read Result after the close to tell the two outcomes apart. Users who are not
 * VIP must get a true return from Events.OpenAgentVipAction before anything is built.
 */
using Common.Ai.Models;
using DeepSeekDeploy.Analysis;
using DeepSeekDeploy.Event;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Tools.Extension;
using Torlavex.AppBase;
using System;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Models
{
    public class AddAgentViewModel : ViewModelBase, IDialogResultable<AgentItem>
    {
        private string _agentName;
        private string _agentContent;
        private string description;
        /// <summary>
        /// IconPath starts at a pack URI to a default image in the resources assembly, so
        /// Result.Icon has a value unless a caller replaces it.
        /// </summary>
        private string _iconPath = "/DeepSeekDeploy.Resources;component/Images/Agent/默认@2x.png";

        public AgentItem Result { get; set; }
        public Action CloseAction { get; set; }

       
        /// <summary>
        /// Each required text setter raises its own change and then asks SaveCommand to re-query
        /// CanSave; the null-conditional cast skips this if SaveCommand is not a RelayCommand.
        /// </summary>
        public string AgentName
        {
            get => _agentName;
            set
            {
                _agentName = value;
                RaisePropertyChanged(nameof(AgentName));
                (SaveCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public string AgentContent
        {
            get => _agentContent;
            set
            {
                _agentContent = value;
                RaisePropertyChanged(nameof(AgentContent));
                (SaveCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        public string Description
        {
            get => description;
            set
            {
                description = value;
                RaisePropertyChanged(nameof(Description));
                (SaveCommand as RelayCommand)?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// No CanExecute re-query here, because CanSave does not look at IconPath.
        /// </summary>
        public string IconPath
        {
            get => _iconPath;
            set
            {
                _iconPath = value;
                RaisePropertyChanged(nameof(IconPath));
            }
        }

        public ICommand SaveCommand { get; }
        public ICommand CancelCommand { get; }

        public AddAgentViewModel()
        {
            SaveCommand = new RelayCommand(Save, CanSave);
            CancelCommand = new RelayCommand(Cancel);
        }

        /// <summary>
        /// All three fields must hold non-whitespace text; for example, a Description of "  " keeps
        /// Save disabled even when the name and content are filled.
        /// </summary>
        private bool CanSave()
        {
            return !string.IsNullOrWhiteSpace(AgentName) && !string.IsNullOrWhiteSpace(AgentContent) && !string.IsNullOrWhiteSpace(Description);
        }

        private void Save()
        {
            // If the upgrade flow returns false, Save returns before Result is set or CloseAction
            // runs, so the dialog stays open.
            if (!AppManager.Current.Account.User.IsVip)
            {
               bool IsupVip= Events.OpenAgentVipAction("添加自定义知识库");
                if (!IsupVip)
                {
                    return;
                }
            }
            Result = new AgentItem
            {
                Icon = IconPath,
                Name = AgentName,
                Content = AgentContent,
                Description = Description,
                Type = "我创建的"
            };
            // The success report is sent only after Result has been built and before the dialog
            // closes.
            AnalysisReportHelper.Report_CustomAgentSuccessCount();


            CloseAction?.Invoke();
        }

        private void Cancel()
        {
            // Clearing Result ensures that a host reading it after the close sees null for a
            // cancelled dialog, even if Result held an earlier value.
            Result = null;
            CloseAction?.Invoke();
        }
    }
}
