/*
 * Shows a dialog for starting a new dialogue: the user types a name and picks a knowledge
 * repository. Loading fills the repository list from the RAG service resolved through SimpleIoc.
 * Confirming stores the chosen repository on AiManager and returns the name as the dialog result.
 * If a generation is running, the user must agree to cancel it first. Cancelling returns an empty
 * string.
 */
using Common.Ai;
using DeepSeekDeployModels.Helper;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using HandyControl.Tools.Extension;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Models
{
    public class AddDialogueViewModel : ViewModelBase, IDialogResultable<string>
    {
        public string Result {get;set;}
        public Action CloseAction { get ; set; }
        private Repository _repository;
        public Repository Repository
        {
            get { return _repository; }
            set { _repository = value; RaisePropertyChanged(); }
        }

        private string _DialogueName;
        public string DialogueName
        {
            get { return _DialogueName; }
            set { _DialogueName = value; RaisePropertyChanged(); }
        }





        private IRAGService RAGService { get; set; }
        public ObservableCollection<Repository> Repositorys { get; set; } = new ObservableCollection<Repository>();
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand LoadedCommand { get; set; }




        public AddDialogueViewModel()
        {
            RAGService = SimpleIoc.Default.GetInstance<IRAGService>();

            CancelCommand = new RelayCommand(CancelMethod);
            ConfirmCommand = new RelayCommand(ConfirmMethod);
            LoadedCommand = new RelayCommand(LoadedMethod);
        }


        /// <summary>
        /// Runs when the view loads and fills Repositorys with the repositories returned by the RAG
        /// service.
        /// </summary>
        private async void LoadedMethod()
        {
            var items = await RAGService.GetRepositories();
            ObservableCollectionHelper.ReplaceItems(Repositorys, items);
            RaisePropertyChanged("Repositorys");
        }





        /// <summary>
        /// Declining the prompt returns early, so the dialog stays open and nothing changes.
        /// Agreeing cancels the shared token source before the repository is applied. A null
        /// Repository is passed to AiManager as it is.
        /// </summary>
        private async void ConfirmMethod()
        {
            if (AiManager.Instance.InProduction)
            {
                var IsCancel = await Singleton<PopupTipHelper>.Instance.ShowConfirm(DeepSeekDeploy.Resources.Helper.LanguageHelper.ShowMainWindowName, "确定后将会取消生成，是否确认？");
                if (!IsCancel) return;

                AiManager.Instance.cts.Cancel();
            }

            AiManager.Instance.Repository = Repository;
            // DialogueName is null if the user never typed anything, so the caller may receive
            // null here instead of an empty string.
            Result = DialogueName;
            CloseAction?.Invoke();
        }

        private void CancelMethod()
        {
            // Cancel leaves AiManager.Instance.Repository unchanged, unlike confirm.
            Result = string.Empty;
            CloseAction?.Invoke();
        }
    }

}
