/*
 * Owns the current conversation for the left panel and keeps it in step with the right pane, the
 * conversation list and the database. A new conversation entity is built on construction and
 * whenever a dialogue starts from the new-dialogue button, the agent picker or
 * NewAgentDialogueAction. Each entry point sets GlobalConfig.PromptWord before calling
 * NewDialogueEntity. When AiManager reports a successful generation, the conversation is updated
 * if it already has an Id and inserted otherwise. Both paths run in one transaction on a pooled
 * connection and store the compressed GatherSources as the message collection content. The panel
 * also toggles the knowledge-base view through IsShowRagAction and OfficeAiMainVm.IsShowRag.
 */
using Common.Ai;
using Common.Ai.Models;
using DeepSeekDeploy.Analysis;
using DeepSeekDeploy.Controls.Views;
using DeepSeekDeploy.DataDB;
using DeepSeekDeploy.DataDB.Models;
using DeepSeekDeploy.Event;
using DeepSeekDeployModels.Helper;
using DeepSeekDeployModels.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using HandyControl.Controls;
using HandyControl.Tools.Extension;
using Torlavex.UI;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Models
{
    public class AppLeftViewModel : ViewModelBase
    {
        private DataDBCurdHelper DataDBCurd;
        private bool _IsShowReturn = false;
        public bool IsShowReturn
        {
            get { return _IsShowReturn; }
            set { _IsShowReturn = value; RaisePropertyChanged("IsShowReturn"); }
        }
        private AppRightViewModel appRight;

        /// <summary>
        /// This collection is shared with the caller. NewDialogueEntity empties it, and its
        /// compressed form is what gets saved.
        /// </summary>
        private ObservableCollection<GatherSourceModel> GatherSources;

        /// <summary>
        /// An Id of 0 or less means the conversation has not been saved yet. The first successful
        /// save assigns the Id.
        /// </summary>
        public Conversation conversation;
        public MessageCollection messageCollection;
        public ConversationListViewModel ConversationList;
        public OfficeAiMainViewModel OfficeAiMainVm;


        public ICommand AddDialogueCommand { get; set; }
        public ICommand SelectRagCommand { get; set; }
        public ICommand ReturnCommand { get; set; }
        public ICommand OpenAgentCommand { get; set; }

        public IFreeSql freeSql { get; set; }

        public AppLeftViewModel(AppRightViewModel _appRight, ObservableCollection<GatherSourceModel> _gatherSources, DataDBCurdHelper _dBCurdHelper, ConversationListViewModel _conversationListViewModel, OfficeAiMainViewModel _OfficeAiMainVm,IFreeSql _freeSql)
        {
            freeSql = _freeSql;
            DataDBCurd = _dBCurdHelper;
            appRight = _appRight;
            GatherSources = _gatherSources;
            ConversationList = _conversationListViewModel;
            OfficeAiMainVm = _OfficeAiMainVm;

            conversation = Singleton<DataDBEntityHelper>.Instance.GetConversation("新对话");
            // The chat is initialised only when a model is already selected.
            if (ModelVm.Instance.CurrentModelItem != null) AiManager.Instance.InitializeChat(ModelVm.Instance.CurrentModelItem.Info.Name);

            // Every successful generation reported by AiManager triggers a save of the current
            // conversation.
            AiManager.Instance.SucceedAction += SucceedMethod;

            AddDialogueCommand = new RelayCommand(AddDialogueMethod);
            SelectRagCommand = new RelayCommand(SelectRagMethod);
            ReturnCommand = new RelayCommand(ReturnMethod);
            OpenAgentCommand = new RelayCommand(OpenAgent);

            // Removing before adding means this instance's handler is never attached twice.
            Events.OpenAgentAction -= OpenAgent;
            Events.OpenAgentAction += OpenAgent;

            Events.NewAgentDialogueAction -= NewAgentDialogue;
            Events.NewAgentDialogueAction += NewAgentDialogue;
        }

        /// <summary>
        /// A string starts a dialogue with that name and keeps the current prompt word. An
        /// AgentItem first installs the agent's prompt and names the dialogue after the agent. Any
        /// other object is ignored.
        /// </summary>
        private void NewAgentDialogue(object obj)
        {
            if (obj is string content)
            {
                NewDialogueEntity(content);
            }
            else if (obj is AgentItem item)
            {
                GlobalConfig.PromptWord = item.Content;
                GlobalConfig.PromptWordChanged?.Invoke(item.Content, item.Name, item.Description);
                NewDialogueEntity(item.Name);
            }
        }

        /// <summary>
        /// The usage report is sent even when the dialog returns null, in which case the name is
        /// null. A null result means the picker closed without a choice.
        /// </summary>
        private async void OpenAgent()
        {
            var res = await Dialog.Show(new AgentListView()).GetResultAsync<AgentItem>();
            AnalysisReportHelper.Report_AgentCount(res?.Name);
            if (res is null)
            {
                return;
            }
            AnalysisReportHelper.Report_ChatOperation(res.Name);


            // The prompt must be set before NewDialogueEntity, which reads GlobalConfig.PromptWord
            // into the new conversation and the cleared chat history.
            GlobalConfig.PromptWord = res.Content;          
            GlobalConfig.PromptWordChanged?.Invoke(res.Content,res.Name,res.Description);
            NewDialogueEntity(res.Name);
        }

        private void SelectRagMethod()
        {
            AnalysisReportHelper.Report_RagModelOperation($"知识库按钮");
            Events.IsShowRagAction?.Invoke(true);
            OfficeAiMainVm.IsShowRag = true;
            IsShowReturn = true;
        }

        private void ReturnMethod()
        {
            IsShowReturnMethod();
        }


        /// <summary>
        /// Undoes SelectRagMethod by hiding the knowledge-base view everywhere it is tracked.
        /// </summary>
        public void IsShowReturnMethod()
        {
            Events.IsShowRagAction.Invoke(false);
            OfficeAiMainVm.IsShowRag = false;
            IsShowReturn = false;
        }


        /// <summary>
        /// A conversation that is already stored is updated and the list regrouped, whatever the
        /// update returns. A new one is inserted and, only on success, added to the list and
        /// selected. That step is marshalled to the UI thread because the awaited database work may
        /// resume elsewhere.
        /// </summary>
        private async void SucceedMethod(bool Succeed)
        {
            if (!Succeed) return;

            if (conversation.Id > 0)
            {
                await UpdateDBDataAsync();
                ConversationList.RefreshGroupedFiles();
                return;
            }



            if (await InsertDBDataAsync())
            {
                UIEx.RunOnUI(() =>
                {
                    conversation.IsSelectItem = true;
                    ConversationList.SelectConversation = conversation;
                    ConversationList.Conversations.Add(conversation);
                    ConversationList.RefreshGroupedFiles();
                });

            }

        }

        /// <summary>
        /// Updates the conversation row, then replaces the stored message content with the
        /// compressed GatherSources. Any false result or exception rolls back and returns false.
        /// The conversation and its messages get the same UpdateAt timestamp.
        /// </summary>
        public async Task<bool> UpdateDBDataAsync()
        {
            // The pooled connection is handed back in finally, whichever path the method takes.
            var conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                try
                {
                    conversation.UpdateAt = System.DateTime.Now;
                    var diaUpdate = await DataDBCurd.UpdateConversationAsync(conversation, transaction);
                    if (!diaUpdate)
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // 压缩数据
                    var bytes = await Singleton<ZipByteHelper>.Instance.SerializeAndCompressAsync(GatherSources);
                    var storedMessages = await DataDBCurd.GetItemMessageAsync(conversation.Id);
                    if (storedMessages is null)
                    {
                        transaction.Rollback();
                        return false;
                    }
                    // The stored row replaces messageCollection so the update targets its existing
                    // Id.
                    messageCollection = storedMessages;
                    messageCollection.Content = bytes;
                    messageCollection.UpdateAt = conversation.UpdateAt;
                    var msgUpdate = await DataDBCurd.UpdateMessageAsync(messageCollection, transaction);
                    if (!msgUpdate)
                    {
                        transaction.Rollback();
                        return false;
                    }
                    transaction.Commit();
                    return true;
                }
                catch
                {
                    transaction.Rollback();
                    return false;
                }
                finally
                {
                    conn.Dispose();
                }
            }

        }

        /// <summary>
        /// Inserts the conversation, then a message collection tied to the new conversation Id. Ids
        /// are written back only after Commit, so a failed insert leaves conversation.Id unset and
        /// the next success tries to insert again. For example, cId 12 and msgResult 30 give
        /// conversation.Id 12, messageCollection.Id 30 and ConversationID 12.
        /// </summary>
        public async Task<bool> InsertDBDataAsync()
        {

            var conn = freeSql.Ado.MasterPool.Get();
            using (var transaction = conn.Value.BeginTransaction())
            {
                try
                {

                    // 插入 Conversation
                    var cId = await DataDBCurd.InsertConversationAsync(conversation, transaction);
                    if (cId <= 0)
                    {
                        transaction.Rollback();
                        return false;
                    }

                    // 压缩数据
                    var bytes = await Singleton<ZipByteHelper>.Instance.SerializeAndCompressAsync(GatherSources);
                    messageCollection = Singleton<DataDBEntityHelper>.Instance.GetMessageCollection(cId, bytes);
                    messageCollection.Name = conversation.Name;
                    // 插入 MessageCollection
                    var msgResult = await DataDBCurd.InsertMessageAsync(messageCollection, transaction);
                    if (msgResult <= 0)
                    {
                        transaction.Rollback();
                        return false;
                    }
                    transaction.Commit();
                    conversation.Id = cId;
                    messageCollection.Id = msgResult;
                    messageCollection.ConversationID = cId;
                    return true;
                }
                catch
                {
                    transaction.Rollback();
                    return false;
                }
                finally
                {
                    conn.Dispose();
                }
            }


        }

        /// <summary>
        /// Starts a fresh default dialogue and clears the right pane's loading, dialogue and upload
        /// state, both on appRight and on its SendModel. It also hides the knowledge-base view
        /// whether or not it was shown.
        /// </summary>
        public void ReturnWindow()
        {
            NewDialogueEntity("新对话");
            appRight.IsDataloading = false;
            appRight.IsShowDialogue = false;
            appRight.UploadedFiles.Clear();
            appRight.FileMessage = string.Empty;
            appRight.SendModel.UploadedFiles.Clear();
            appRight.SendModel.FileMessage = string.Empty;
            ConversationList.SelectConversation = conversation;
            Events.IsShowRagAction.Invoke(false);
            OfficeAiMainVm.IsShowRag = false;
        }

        /// <summary>
        /// Restores the default prompt and notifies with nulls, so the new dialogue carries no
        /// agent prompt.
        /// </summary>
        private void AddDialogueMethod()
        {
            AnalysisReportHelper.Report_ChatOperation("开启新对话");
            GlobalConfig.PromptWord = GlobalConfig.DefaultPromptWord;
            GlobalConfig.PromptWordChanged?.Invoke(null, null, null);
            NewDialogueEntity("新对话");
        }

        /// <summary>
        /// Deselects the old conversation before replacing it, then builds a new unsaved one from
        /// the current prompt word, agent name and agent description. The new conversation is
        /// selected in the list and tagged with AiManager's repository when one is set. The method
        /// then clears the right pane's messages, the gathered sources and the AI chat history.
        /// Nothing is written to the database until SucceedMethod runs.
        /// </summary>
        public void NewDialogueEntity(string _Name)
        {
            if (OfficeAiMainVm.IsShowRag)
                IsShowReturnMethod();

            conversation.IsSelectItem = false;
            conversation = Singleton<DataDBEntityHelper>.Instance.GetConversation(_Name,GlobalConfig.PromptWord,GlobalConfig.AgentName,GlobalConfig.AgentDescription);
            if (ConversationList != null)
            {
                ConversationList.SelectConversation = conversation;
            }
            if (AiManager.Instance.Repository is not null)
            {
                conversation.RepositoryID = AiManager.Instance.Repository.Id;
            }
            appRight.ClearMessage();
            appRight.SendModel?.CloseSelectedMode();
            ObservableCollectionHelper.ReplaceItems(GatherSources, new ObservableCollection<GatherSourceModel>());
            AiManager.Instance.ClearChatMessageList(GlobalConfig.PromptWord);
        }
    }
}
