/*
 * Lets the user pick one existing knowledge repository in a dialog and returns its Id as the
 * string Result. LoadedCommand fills Repositorys from the RAG service resolved in the constructor.
 * Confirm returns the bound Repository's Id, or an empty string when nothing is selected. Cancel
 * always returns empty, and both then invoke CloseAction.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using HandyControl.Tools.Extension;

using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;

using System;
using System.Windows.Input;
using System.Collections.ObjectModel;

using RAG = Torlavex.AI.RAG;


namespace DeepSeekDeploy.Controls.Models.Rag
{
    public class CorrelationRagViewModel : ViewModelBase, IDialogResultable<string>
    {
        public string Result { get; set; }
        public Action CloseAction { get; set; }

        private RAG.Entities.Repository _repository;
        public RAG.Entities.Repository Repository
        {
            get { return _repository; }
            set { _repository = value; RaisePropertyChanged(nameof(Repository)); }
        }

        public ObservableCollection<RAG.Entities.Repository> Repositorys { get; set; } = new ObservableCollection<RAG.Entities.Repository>();

        private IRAGService RAGService { get; set; }

        public ICommand LoadedCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }


        public CorrelationRagViewModel()
        {
            // IRAGService must already be registered in SimpleIoc.Default when this view model is
            // built.
            RAGService = SimpleIoc.Default.GetInstance<IRAGService>();
            LoadedCommand = new RelayCommand(LoadedMethod);
            CancelCommand = new RelayCommand(CancelMethod);
            ConfirmCommand = new RelayCommand(ConfirmMethod);
        }


        private void ConfirmMethod()
        {
            Result = string.Empty;
            if (Repository != null)
                Result = Repository.Id;

            CloseAction?.Invoke();
        }

        private void CancelMethod()
        {
            Result = string.Empty;
            CloseAction?.Invoke();
        }

        /// <summary>
        /// ReplaceItems swaps the whole contents, so firing Loaded again does not duplicate
        /// entries. An exception from GetRepositories is not handled here.
        /// </summary>
        public async void LoadedMethod()
        {
            var items = await RAGService.GetRepositories();
            Repositorys.ReplaceItems(items);
            RaisePropertyChanged(nameof(Repositorys));
        }
    }
}
