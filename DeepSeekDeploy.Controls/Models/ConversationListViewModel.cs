/*
 * Backs the conversation history list: it loads stored conversations, shows them in a view grouped
 * by listEnun and sorted newest first, and handles selecting, renaming, deleting, clearing and
 * linking a knowledge base. Selecting a conversation loads its compressed message history into the
 * GatherSources collection that was passed in. It then rebuilds the AI chat history from those
 * entries and sets the global prompt word. The Switchover flag is raised while a switch or single
 * delete runs, and a select or delete started meanwhile is turned away with a "too fast" tip.
 * Database writes run inside a transaction on a connection taken from the FreeSql master pool, and
 * commit only when every step reports success.
 */
using DeepSeekDeploy.Controls.MessageEvent;
using DeepSeekDeploy.DataDB;
using DeepSeekDeploy.DataDB.Models;
using DeepSeekDeploy.Resources.Helper;
using DeepSeekDeployModels.Models;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using HandyControl.Tools.Extension;
using HandyControl.Controls;
using Microsoft.Extensions.AI;
using Torlavex.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using Common.Ai;
using DeepSeekDeployModels.Helper;
using Torlavex.AI.RAG;
using DeepSeekDeploy.Controls.Views.Rag;
using System.Linq;

namespace DeepSeekDeploy.Controls.Models
{
    /// <summary>
    /// 左侧背景
    /// </summary>
    public class ConversationListViewModel : ViewModelBase
    {
        /// <summary>
        /// 数据库操作
        /// </summary>
        private DataDBCurdHelper DataDBCurd;

        /// <summary>
        /// 选中Item
        /// </summary>
        private Conversation _SelectConversation;

        /// <summary>
        /// /上下文跟step1，2的内容绑定
        /// </summary>
        private ObservableCollection<Conversation> _Conversations;

        /// <summary>
        /// 是否正在进行切换
        /// </summary>
        public bool Switchover { get; set; } = false;

        /// <summary>
        /// 首次加载...数据
        /// </summary>
        public ICommand LoadedCommand { get; set; }

        /// <summary>
        /// Item 选中
        /// </summary>
        public ICommand SelectItemCommand { get; }

        /// <summary>
        /// Item 更多
        /// </summary>
        public ICommand MoreItemCommand { get; }

        /// <summary>
        /// Item 弹出框隐藏
        /// </summary>
        public ICommand HideItemPopupCommand { get; }

        /// <summary>
        /// Item 弹出框显示
        /// </summary>
        public ICommand ShowItemPopupCommand { get; }

        /// <summary>
        /// Item 名称修改
        /// </summary>
        public ICommand UpdateItemNameCommand { get; }

        /// <summary>
        /// Item 删除名称
        /// </summary>
        public ICommand DeleteItemNameCommand { get; }

        /// <summary>
        /// 失去焦点
        /// </summary>
        public ICommand LostFocusCommand { get; }

        /// <summary>
        /// 按下键盘Enter
        /// </summary>
        public ICommand EnterCommand { get; }
        /// <summary>
        /// 已关联知识库
        /// </summary>
        public ICommand CorrelationRagCommand { get; }

        /// <summary>
        /// IFreeSql操作
        /// </summary>
        public IFreeSql freeSql { get; set; }

        /// <summary>
        /// 说话内容
        /// 使用命令
        /// </summary>
        public Conversation SelectConversation
        {
            get { return _SelectConversation; }
            set
            {
                // The setter requires a non-null value: value.Id is read when a previous item
                // exists, and IsSelectItem is always set on it. Moving to a different Id clears
                // the old item's selection, popup and rename flags first.
                if (_SelectConversation != null)
                {
                    if (_SelectConversation.Id != value.Id)
                    {
                        _SelectConversation.IsSelectItem = false;
                        _SelectConversation.IsItemShowPopup = false;
                        _SelectConversation.IsUpdateItemName = false;
                        RaisePropertyChanged(nameof(SelectConversation));
                    }
                }
                _SelectConversation = value;
                _SelectConversation.IsSelectItem = true;
                RaisePropertyChanged(nameof(SelectConversation));
            }
        }


        /// <summary>
        /// 上下文跟step1，2的内容绑定
        /// </summary>
        public ObservableCollection<Conversation> Conversations
        {
            get { return _Conversations; }
            set
            {
                _Conversations = value;
                RaisePropertyChanged(nameof(Conversations));
            }
        }

        /// <summary>
        /// 列表数据
        /// </summary>
        public ObservableCollection<GatherSourceModel> GatherSources { get; }

        /// <summary>
        /// This is the default view over Conversations, and WPF shares it with any control bound
        /// directly to that collection. RefreshGroupedFiles re-runs its grouping and sorting.
        /// </summary>
        public ICollectionView ConversationsView { get; set; }
        public ConversationListViewModel(DataDBCurdHelper _dBCurdHelper, IFreeSql _freeSql, ObservableCollection<GatherSourceModel> _gatherSources)
        {
            DataDBCurd = _dBCurdHelper;
            freeSql = _freeSql;
            GatherSources = _gatherSources;
            Conversations = new ObservableCollection<Conversation>();
            LoadedCommand = new RelayCommand(LoadedMethod);

            SelectItemCommand = new RelayCommand<Conversation>(SelectItemMethod);

            HideItemPopupCommand = new RelayCommand<Conversation>((item) => { item.IsItemShowPopup = false; });

            ShowItemPopupCommand = new RelayCommand<Conversation>((item) => { item.IsItemShowPopup = true; });

            UpdateItemNameCommand = new RelayCommand<Conversation>(UpdateItemNameMethod);

            DeleteItemNameCommand = new RelayCommand<Conversation>(DeleteItemNameMethod);

            // Both LostFocusCommand and EnterCommand end in SingleEnterMethod, so leaving the edit
            // box commits a rename the same way Enter does.
            LostFocusCommand = new RelayCommand<Conversation>(SingleEnterMethod);

            EnterCommand = new RelayCommand<Conversation>(SingleEnterMethod);

            //这个要放这里 由于是异步执行 数据加载过来之前容易出问题
            BindingOperations.EnableCollectionSynchronization(GatherSources, this);

            // Grouping and sorting go on the default view, so a control bound to Conversations
            // shows the groups without a separate view.
            ConversationsView = CollectionViewSource.GetDefaultView(Conversations);

            // 配置分组
            ConversationsView.GroupDescriptions.Add(new PropertyGroupDescription("listEnun"));
            // Rename sets UpdateAt to now and refreshes the view, and the descending sort then
            // places the renamed conversation first.
            ConversationsView.SortDescriptions.Add(new SortDescription("UpdateAt", ListSortDirection.Descending));

            // Any DeleteAllData message on the default messenger reaches DeleteAllDataHandler,
            // which asks the user to confirm before deleting.
            Messenger.Default.Register<DeleteAllData>(this, DeleteAllDataHandler);

            CorrelationRagCommand = new RelayCommand<Conversation>(CorrelationRagMethod);
        }

        /// <summary>
        /// 已关联知识库
        /// </summary>
        /// <param name="conversation"></param>
        private async void CorrelationRagMethod(Conversation conversation)
        {
            // isSelected is taken before the dialog opens. It limits both the in-progress check
            // and the swap of the active repository to the conversation currently open.
            bool isSelected = conversation.Id == SelectConversation?.Id;
            conversation.IsItemShowPopup = false;
            if (isSelected)
            {
                if (AiManager.Instance.InProduction)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "正在生成中，请等待生成完成后再操作！", "");
                    return;
                }
            }

            // The dialog's string result is the chosen repository Id, and a blank result is
            // treated as cancel.
            var selectedId = await Dialog.Show<CorrelationRagView>(LanguageHelper.ShowMainWindowName)
             .GetResultAsync<string>();
            if (string.IsNullOrWhiteSpace(selectedId)) return;
          
            try
            {
                // Picking the repository already linked leaves both the record and the active
                // repository untouched.
                if (!string.IsNullOrWhiteSpace(conversation.RepositoryID) && conversation.RepositoryID == selectedId)
                {
                    return;
                }
                else
                {
                    // The new Id is set on the object before the save, so it stays set in memory
                    // even when UpdateDBDataAsync returns false.
                    conversation.RepositoryID = selectedId;
                    await UpdateDBDataAsync(conversation);
                    if (isSelected)
                    {
                        // The active repository in AiManager changes only for the open
                        // conversation, and only when the service lists a repository with that Id.
                        // If none matches, the previous one stays.
                        var RAGService = SimpleIoc.Default.GetInstance<IRAGService>();
                        var items = await RAGService.GetRepositories();
                        if (items != null && items.Length > 0)
                        {
                            var found = items.FirstOrDefault(r => r.Id == selectedId);
                            if (found != null)
                            {
                                AiManager.Instance.Repository = found;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception in the save or the lookup leaves AiManager with no active
                // repository.
                AiManager.Instance.Repository = null;
            }
        }


        private async void DeleteAllDataHandler(DeleteAllData deleteAll)
        {
            bool confirmed = await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "是否确认删除全部记录？删除后无法恢复。");
            if (confirmed)
            {
                // If either database dependency is missing, nothing is deleted and no tip is
                // shown.
                if (DataDBCurd != null && freeSql != null)
                {
                    var deleted = await DeleteAllDBDataAsync();
                    if (deleted)
                    {
                        await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "删除成功！", "");
                        // After a successful clear, the list is emptied and AppLeftViewModel
                        // starts a fresh "新对话" dialogue, so no deleted conversation stays on
                        // screen.
                        Conversations.ReplaceItems(new ObservableCollection<Conversation>());
                        var leftVM = SimpleIoc.Default.GetInstance<AppLeftViewModel>();
                        leftVM.NewDialogueEntity("新对话");
                    }
                    else
                    {
                        await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "删除失败！", "");
                    }
                }
            }
        }

        /// <summary>
        /// 选中了Item
        /// </summary>
        /// <param name="item"></param>
        public async void SelectItemMethod(Conversation item)
        {
            try
            {
                // The early return leaves the method entirely, so the chat history and prompt
                // below are not rebuilt while another switch is loading.
                if (Switchover)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "操作太快请稍后再试。", "");
                    return;
                }
                // Clicking the conversation that is already selected skips the reload but still
                // falls through to rebuild the chat history and prompt below.
                if (SelectConversation?.Id != item.Id)
                {
                    if (AiManager.Instance.InProduction)
                    {
                        // While a reply is being generated, switching cancels it through
                        // AiManager's token source, but only after the user confirms. Declining
                        // leaves the selection and the generation as they were.
                        var isOk = await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "正在生成中是否确认取消?");
                        if (isOk)
                        {
                            AiManager.Instance.cts.Cancel();
                            SelectConversation = item;
                            // Switchover stays true from here until the end of the method. An
                            // exception in the load is swallowed, and the rebuild and reset below
                            // still run.
                            Switchover = true;
                            await GetIdAllDataList(SelectConversation);
                        }
                        else return;
                    }
                    else
                    {
                        SelectConversation = item;
                        Switchover = true;
                        await GetIdAllDataList(SelectConversation);
                    }
                }
            }
            catch (Exception)
            {
            }

            // The AI history is rebuilt from GatherSources in order. Right entries become user
            // messages and Left entries become assistant messages, while Center entries and empty
            // texts are skipped. For example, [Right "hi", Left "hello", Center] gives two
            // messages.
            var ChatMessageList = new List<ChatMessage>();
            foreach (var source in GatherSources)
            {
                switch (source.IsLeftPosition)
                {
                    case DeepSeekDeployModels.Enum.RoleEnum.Right:
                        {
                            if (!string.IsNullOrEmpty(source.UserItem.Content))
                                ChatMessageList.Add(new ChatMessage(ChatRole.User, source.UserItem.Content));
                        }
                        break;
                    case DeepSeekDeployModels.Enum.RoleEnum.Left:
                        {
                            if (!string.IsNullOrEmpty(source.ReplyContent))
                                ChatMessageList.Add(new ChatMessage(ChatRole.Assistant, source.ReplyContent));
                        }
                        break;
                    case DeepSeekDeployModels.Enum.RoleEnum.Center:
                        {

                        }
                        break;
                }
            }

            // With no PromptWord, the global prompt falls back to the default and listeners get
            // three nulls. Otherwise they get the conversation's prompt, agent name and agent
            // description.
            if (string.IsNullOrEmpty(item.PromptWord))
            {
                GlobalConfig.PromptWord = GlobalConfig.DefaultPromptWord;
                GlobalConfig.PromptWordChanged?.Invoke(null, null, null);
            }
            else
            {
                GlobalConfig.PromptWord = item.PromptWord;
                GlobalConfig.PromptWordChanged?.Invoke(item.PromptWord, item.AgentName, item.AgentDescription);
            }

            // The message list is handed to AiManager before Switchover is released, so a new
            // selection cannot begin before the history is set.
            AiManager.Instance.SetMessageList(ChatMessageList);
            Switchover = false;
        }

        /// <summary>
        /// 进入首页加载
        /// </summary>
        private async void LoadedMethod()
        {
            await ConversationAllList();
        }

        /// <summary>
        /// 修改名称完成
        /// </summary>
        public async void SingleEnterMethod(Conversation conversation)
        {
            if (conversation == null)
                return;
            // Extend1 holds the name from when editing began. The test runs before Trim, so
            // editing "Plan" to "Plan " counts as a change: the trimmed "Plan" is saved again with
            // a new UpdateAt.
            if (conversation.Name != conversation.Extend1 && !string.IsNullOrEmpty(conversation.Name))
            {
                conversation.Name = conversation.Name.Trim();
                conversation.UpdateAt = DateTime.Now;
                conversation.Extend1 = conversation.Name;
                await UpdateDBDataAsync(conversation);
                RefreshGroupedFiles();
            }
            else
            {
                // An empty or unchanged name is reverted to the name from when editing started.
                conversation.Name = conversation.Extend1;
            }
            // Edit mode ends on both paths, including when the save returned false.
            conversation.IsUpdateItemName = false;
        }

        /// <summary>
        /// 历史记录所有加载
        /// </summary>
        public async Task ConversationAllList()
        {
            var items = await DataDBCurd.AllConversationAsync();
            Conversations.ReplaceItems(items);
            // Removing the handler before adding it keeps exactly one subscription, however many
            // times the list is reloaded.
            Conversations.CollectionChanged -= Conversations_CollectionChanged;
            Conversations.CollectionChanged += Conversations_CollectionChanged;
        }

        private void Conversations_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any add, remove or reset re-runs grouping and sorting, for example after a
            // conversation is removed in DeleteItemNameMethod.
            RefreshGroupedFiles();
        }

        /// <summary>
        /// 刷新列表  
        /// </summary>
        public void RefreshGroupedFiles()
        {
            //下面这一句必须要有--不然会出现线程异常问题
            UIEx.RunOnUI(() => { ConversationsView.Refresh(); });
        }

        /// <summary>
        /// 名称修改
        /// </summary>
        private void UpdateItemNameMethod(Conversation conversation)
        {
            // Entering edit mode closes the popup and copies the current name into Extend1.
            // SingleEnterMethod uses that copy to detect a change or to revert.
            conversation.IsItemShowPopup = false;
            conversation.IsUpdateItemName = true;
            conversation.Extend1 = conversation.Name;
        }

        /// <summary>
        /// 删除记录
        /// </summary>
        private async void DeleteItemNameMethod(Conversation conversation)
        {
            try
            {
                // This is the same Switchover guard as selection, so a delete cannot start while a
                // conversation is loading.
                if (Switchover)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "操作太快请稍后再试。", "");
                    return;
                }

                conversation.IsItemShowPopup = false;
                var isOk = await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "是否确认删除记录？删除后无法恢复。");
                if (isOk)
                {
                    // Switchover is raised only after the user confirms, and it is cleared at the
                    // end on every path, including a declined prompt or an exception.
                    Switchover = true;
                    var deleted = await DeleteDBDataAsync(conversation);
                    if (deleted == true)
                    {
                        // The item leaves the list only after the database delete commits, and the
                        // removal triggers a view refresh through CollectionChanged.
                        Conversations.Remove(conversation);
                        // Deleting the open conversation starts a new "新对话" dialogue, so the
                        // deleted history does not stay on screen.
                        if (conversation?.Id == SelectConversation?.Id)
                        {
                            var leftVM = SimpleIoc.Default.GetInstance<AppLeftViewModel>();
                            leftVM.NewDialogueEntity("新对话");
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            Switchover = false;
        }


        /// <summary>
        /// 获取历史聊天记录
        /// </summary>
        /// <param name="conversation"></param>
        /// <returns></returns>
        private async Task<bool> GetIdAllDataList(Conversation conversation)
        {
            // The stored record's Content is decompressed into a GatherSourceModel collection. If
            // the record or the decoded list is missing, the method returns false with
            // GatherSources untouched.
            var leftVM = SimpleIoc.Default.GetInstance<AppLeftViewModel>();
            var rightVM = SimpleIoc.Default.GetInstance<AppRightViewModel>();
            // Sets the loading flag and closes any open send mode before loading. The early false
            // returns below clear it again.
            rightVM.IsDataloading = true;
            rightVM.SendModel?.CloseSelectedMode();

            var storedMessages = await DataDBCurd.GetItemMessageAsync(conversation.Id);
            if (storedMessages == null)
            {
                rightVM.IsDataloading = false;
                return false;
            }

            var listData = await Singleton<ZipByteHelper>.Instance.DecompressAndDeserializeAsync<ObservableCollection<GatherSourceModel>>(storedMessages.Content);
            //这里的datas是传过来的 新的list集合
            if (listData == null)
            {
                rightVM.IsDataloading = false;
                return false;
            }

            // ReplaceItems changes the contents of the existing collection, which the constructor
            // registered for cross-thread synchronization. Bindings to it keep working.
            GatherSources.ReplaceItems(listData);
            //老的取消选中状态
            leftVM.conversation.IsSelectItem = false;
            //修改对象赋值新上下文
            leftVM.conversation = conversation;
            rightVM.IsDataloading = false;
            //显示隐藏一骤
            rightVM.IsShowDialogue = true;
            leftVM.IsShowReturnMethod();
            try
            {
                // A conversation with no RepositoryID, or one the service no longer lists, leaves
                // AiManager's active repository as it was.
                if (!string.IsNullOrWhiteSpace(conversation.RepositoryID))
                {
                    var RAGService = SimpleIoc.Default.GetInstance<IRAGService>();
                    var items = await RAGService.GetRepositories();
                    if (items != null && items.Length > 0)
                    {
                        var found = items.FirstOrDefault(r => r.Id == conversation.RepositoryID);
                        if (found != null)
                        {
                            AiManager.Instance.Repository = found;
                        }
                    }
                }

            }
            catch (Exception)
            {
                // A failure while fetching repositories leaves no active repository.
                AiManager.Instance.Repository = null;
            }
            return true;
        }

        /// <summary>
        /// 删除某个历史记录
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteDBDataAsync(Conversation conversation)
        {
            // Null conversations and Ids below zero are rejected without opening a connection.
            if (conversation == null || conversation.Id < 0)
                return false;
            // A pooled connection supplies the transaction, and it is returned to the pool in the
            // finally block on every path.
            var conn = freeSql.Ado.MasterPool.Get();
            var dbConn = conn.Value;
            using var transaction = dbConn.BeginTransaction();
            try
            {
                // A conversation with no stored message record is not deleted, and the method
                // returns false.
                var message = await DataDBCurd.GetItemMessageAsync(conversation.Id);
                if (message == null)
                {
                    transaction.Rollback();
                    return false;
                }
                // The message record and the conversation are deleted in one transaction, so
                // either both rows are removed or neither is.
                bool msgDeleted = await DataDBCurd.DeleteMessageAsync(message.Id, transaction);
                if (!msgDeleted)
                {
                    transaction.Rollback();
                    return false;
                }
                bool diaDeleted = await DataDBCurd.DeleteConversationAsync(conversation.Id, transaction);
                if (!diaDeleted)
                {
                    transaction.Rollback();
                    return false;
                }
                transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                return false;
            }
            finally 
            {
                conn.Dispose();
            }
        }

        /// <summary>
        /// 修改某个历史记录
        /// </summary>
        /// <returns></returns>
        public async Task<bool> UpdateDBDataAsync(Conversation conversation)
        {
            // Only conversations with a positive Id are written.
            if (conversation == null || conversation.Id <= 0)
                return false;
            var conn = freeSql.Ado.MasterPool.Get();
            var dbConn = conn.Value;
            using var transaction = dbConn.BeginTransaction();
            try
            {
                bool diaUpdated = await DataDBCurd.UpdateConversationAsync(conversation, transaction);
                if (!diaUpdated)
                {
                    transaction.Rollback();
                    return false;
                }
                transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                transaction.Rollback();
                return false;
            }
            finally
            {
                conn.Dispose();
            }
        }

        /// <summary>
        /// 删除所有
        /// </summary>
        /// <returns></returns>
        public async Task<bool> DeleteAllDBDataAsync()
        {
            var conn = freeSql.Ado.MasterPool.Get();
            var dbConn = conn.Value;
            //使用using语句自动管理事务生命周期
            using var transaction = dbConn.BeginTransaction();
            try
            {
                // Only a negative count counts as failure. Deleting zero rows from an empty
                // database commits and returns true.
                int msgDeleted = await DataDBCurd.DeleteAllAsync(transaction);
                if (msgDeleted < 0)
                {
                    transaction.Rollback();
                    return false;
                }
                transaction.Commit();
                return true;
            }
            catch (Exception ex)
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
}
