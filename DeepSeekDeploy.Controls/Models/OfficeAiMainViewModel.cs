using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

using Common.Ai;
using Torlavex.AI.RAG;

namespace DeepSeekDeploy.Controls.Models
{
    public class OfficeAiMainViewModel : ViewModelBase
    {
        /// <summary>
        /// 是否显示RAG
        /// </summary>
        public bool IsShowRag
        {
            get => _IsShowRag;
            set
            {
                _IsShowRag = value;
                this.RaisePropertyChanged("IsShowRag");
            }
        }

        private bool _IsShowRag = false;

        public SendUserMessageViewModel SendModel;

      
        public ICommand LoadedCommand { get; set; }
        public OfficeAiMainViewModel()
        {
            LoadedCommand = new RelayCommand(LoadedAsync);
           

        }
        /// <summary>
        /// Runs on every Loaded event. Each run re-fetches SendModel and calls RAGService.InitAsync
        /// again.
        /// </summary>
        public async void LoadedAsync() 
        {
            SendModel = SimpleIoc.Default.GetInstance<SendUserMessageViewModel>();
            SendModel.RefreshList();
            SendModel.RefreshListItem();

            // Must be set before InitMethod, which dereferences it. A failed start of the store is
            // caught here, since nothing could catch it from this async void handler.
            RAGService = SimpleIoc.Default.GetInstance<IRAGService>();
            try
            {
                await InitMethod();
            }
            catch (Exception)
            {
            }
        }

        private IRAGService RAGService { get; set; }
        public async Task InitMethod()
        {
            await RAGService.InitAsync();
            // The service is handed to AiManager only after InitAsync succeeds. If InitAsync
            // throws, the handoff is skipped.
            AiManager.Instance.RAGService = RAGService;
        }
    }
}
