/*
 * Drives the chat input area: choosing a chat mode and model, offering knowledge bases, collecting
 * uploaded document text, and sending a message. SendMethod first gates non-VIP users on a stored
 * trial count. It then appends a user item and an empty AI item to GatherSources, adds the user
 * text and an optional RAG context message to AiManager.Instance.chatMessages, and streams a
 * reply. ReceiveData takes each chunk, splits a leading think block from the answer and writes
 * into the last GatherSources item. SucceedMethod finalises that item and may rename the
 * conversation, and ClearTemDataValue resets the per-reply state after every send.
 */
using AiHub;
using AiHub.Models;
using Common.Ai;
using DeepSeekDeploy.Analysis;
using DeepSeekDeploy.DataDB.Models;
using DeepSeekDeploy.Resources.Controls;
using DeepSeekDeploy.Resources.Helper;
using DeepSeekDeploy.Event;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Extensions.AI;
using Microsoft.Win32;
using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AppBase;
using DeepSeekDeployModels.Enum;
using DeepSeekDeployModels.Helper;
using DeepSeekDeployModels.Models;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;

namespace DeepSeekDeploy.Controls.Models
{
    public class SendUserMessageViewModel : ViewModelBase
    {
        #region 属性
        /// <summary>
        /// 知识库
        /// </summary>
        IRAGService RAGService { get; set; }

        /// <summary>
        /// 模式选择相关
        /// </summary>
        public void SelectMode(string modeName, bool isNewChat = false)
        {
            // An empty name does nothing. Callers passing isNewChat skip the analytics report but
            // still apply the mode.
            if (string.IsNullOrEmpty(modeName))
                return;
            //isNewChat新建对话不记录功能记录
            if (!isNewChat)
                AnalysisReportHelper.Report_ChatFunctionCount(modeName);

            // Choosing a mode hides the mode picker. CloseSelectedMode shows it again and clears
            // the name and icon.
            SelectedModeName = modeName;
            IsModeSelectionVisible = false;
            // 根据不同模式显示不同热词
            switch (modeName)
            {
                case "编程":
                    SelectedModeIcon = "/DeepSeekDeploy.Resources;component/Images/ChatMode/ic_codeedit@2x.png";
                    DefaultText = "请输入编程需求";
                    break;
                case "深入研究":
                    SelectedModeIcon = "/DeepSeekDeploy.Resources;component/Images/ChatMode/ic_further study@2x.png";
                    DefaultText = "请输入研究课题";
                    break;
                case "数据分析":
                    SelectedModeIcon = "/DeepSeekDeploy.Resources;component/Images/ChatMode/ic_dataaanalyse@2x.png";
                    DefaultText = "请输入数据分析任务";
                    break;
                case "答疑解惑":
                    SelectedModeIcon = "/DeepSeekDeploy.Resources;component/Images/ChatMode/ic_qanda@2x.png";
                    DefaultText = "请输入您的疑难问题";
                    break;
                case "帮我写作":
                    SelectedModeIcon = "/DeepSeekDeploy.Resources;component/Images/ChatMode/ic_writer@2x.png";
                    DefaultText = "请输入写作主题";
                    break;
                // Any other name gets no icon and a placeholder built from the name itself.
                default:
                    SelectedModeIcon = "";
                    DefaultText = "请输入" + modeName + "相关内容...";
                    break;
            }
        }

        /// <summary>
        /// Bound to MoreModeCommand. The choice is still reported to analytics, but no mode is
        /// applied and only a notice popup with a cancel button is shown.
        /// </summary>
        private async void MoreMode(string modeName)
        {
            if (string.IsNullOrEmpty(modeName))
                return;
            AnalysisReportHelper.Report_ChatFunctionCount(modeName);
            await PopupTipHelper.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "功能正在开发中，敬请期待！", "");
        }
        /// <summary>
        /// 关闭选中的模式
        /// </summary>
        public void CloseSelectedMode()
        {
            // Restores the same placeholder that defaultText starts with.
            IsModeSelectionVisible = true;
            SelectedModeName = string.Empty;
            SelectedModeIcon = string.Empty;
            DefaultText = "请输入内容，【Shift】+【回车】可换行输入";
        }

        /// <summary>
        /// 停止AI模型的输出
        /// </summary>
        public ICommand StopAiModelOutputCommand { get; set; }
        /// <summary>
        /// 数据库的值
        /// </summary>
        private Repository _repository;
        public Repository Repository
        {
            set
            {
                // A null assignment is ignored, so the previous selection stays. The "-1" entry
                // clears AiManager's repository, which makes SendMethod skip the RAG lookup; any
                // other entry becomes the repository AiManager uses.
                if (value == null)
                    return;
                _repository = value;
                if (value.Id.Equals("-1"))
                {
                    AiManager.Instance.Repository = null;
                }
                else
                {
                    AiManager.Instance.Repository = value;
                }
                RaisePropertyChanged("Repository");
            }
            get => _repository;
        }
        public ObservableCollection<Repository> Repositorys { get; set; } = new ObservableCollection<Repository>();
        public ObservableCollection<GatherSourceModel> GatherSources { get; set; }
        
        /// <summary>
        /// 已上传的文件路径列表
        /// </summary>
        public ObservableCollection<string> UploadedFiles 
        { 
            get => uploadedFiles;
            set
            {
                uploadedFiles = value;
                RaisePropertyChanged("UploadedFiles");
            }
        }

        private ObservableCollection<string> uploadedFiles = new ObservableCollection<string>();

        private ModelItem _DeepseekClass;
        /// <summary>
        /// 模型列表
        /// </summary>

        public ObservableCollection<ModelItem> Deepseeks { get; set; } = new ObservableCollection<ModelItem>();
        public ModelItem DeepseekClassItem
        {
            get => _DeepseekClass;
            set
            {
                _DeepseekClass = value;
                // Only a model with a different id switches ModelVm's current item and rebuilds
                // AiManager's client by name. Re-selecting the current model, or null, just stores
                // and notifies. When value is not null, ModelVm.Instance.CurrentModelItem must not
                // be null either.
                if (value != null && value.Info.Id != ModelVm.Instance.CurrentModelItem.Info.Id)
                {
                    ModelVm.Instance.CurrentModelItem = value;
                    AiManager.Instance.UpdateModelClient(ModelVm.Instance.CurrentModelItem.Info.Name);
                }
                RaisePropertyChanged("DeepseekClassItem");
            }
        }
        /// <summary>
        /// True when input is allowed. SendMethod sets it false while a reply is produced, and
        /// ClearTemDataValue sets it back to true.
        /// </summary>
        private bool _IsOutput = true;
        public bool IsOutput
        {
            get => _IsOutput;
            set
            {
                _IsOutput = value;
                RaisePropertyChanged("IsOutput");
            }
        }

        /// <summary>
        /// 文本框焦点状态
        /// </summary>
        private bool textBoxIsFocused;
        public bool TextBoxIsFocused
        {
            get => textBoxIsFocused;
            set
            {
                textBoxIsFocused = value;
                RaisePropertyChanged("TextBoxIsFocused");
            }
        }

        private UserTextBox sendMessageBox;
        public UserTextBox SendMessageBox
        {
            get => sendMessageBox;
            set
            {
                sendMessageBox = value;
                RaisePropertyChanged("SendMessageBox");
            }
        }

        private string _sendMessage;
        /// <summary>
        /// 聊天框的内容
        /// </summary>
        public string SendMessage
        {
            get => _sendMessage;
            set
            {
                _sendMessage = value;
                RaisePropertyChanged("SendMessage");
            }
        }

        /// <summary>
        /// 聊天框的文本内容
        /// </summary>
        public string FileMessage
        {
            // Holds the concatenated text of all uploaded files, each followed by a newline.
            // UploadFileMethod builds it, RemoveFileMethod rebuilds it, and SendMethod prepends it
            // to SendMessage.
            get;
            set;
        }

        public ICommand SendCommand { get; set; }
        public ICommand UploadFileCommand { get; set; }
        public ICommand RemoveFileCommand { get; set; }
        public ICommand SelectModeCommand { get; set; }
        public ICommand MoreModeCommand { get; set; }
        public ICommand CloseSelectedModeCommand { get; set; }

        private bool _isModeSelectionVisible = true; // 默认显示模式选择界面
        public bool IsModeSelectionVisible
        {
            get => _isModeSelectionVisible;
            set
            {
                _isModeSelectionVisible = value;
                RaisePropertyChanged("IsModeSelectionVisible");
            }
        }

        private string _selectedModeIcon;
        public string SelectedModeIcon
        {
            get => _selectedModeIcon;
            set
            {
                _selectedModeIcon = value;
                RaisePropertyChanged("SelectedModeIcon");
            }
        }

        private string _selectedModeName;
        public string SelectedModeName
        {
            get => _selectedModeName;
            set
            {
                _selectedModeName = value;
                RaisePropertyChanged("SelectedModeName");
            }
        }
        private string defaultText = "请输入内容，【Shift】+【回车】可换行输入";
        public string DefaultText
        {
            get => defaultText;
            set
            {
                defaultText = value;
                RaisePropertyChanged("DefaultText");
            }
        }
        /// <summary>
        /// 消息
        /// </summary>
        private string message { get; set; } = "";
        /// <summary>
        /// 是否深度思考模式
        /// </summary>
        private bool IsThinkModel { get; set; } = false;
        /// <summary>
        /// 深度模式是否输出完毕
        /// </summary>
        private bool PatternThinkEnd { get; set; } = false;
        #endregion
        public SendUserMessageViewModel(ObservableCollection<GatherSourceModel> _gatherSources)
        {
            // Removing before adding keeps this instance's handler attached only once. Each
            // refresh event reloads the repository list.
            Events.RefreshRagAction -= RefreshRagHandler;
            Events.RefreshRagAction += RefreshRagHandler;
            // The RAG service is resolved from the SimpleIoc container, so it must be registered
            // before this view model is constructed.
            RAGService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IRAGService>();
            SendCommand = new RelayCommand(SendMethod);
            UploadFileCommand = new RelayCommand(UploadFileMethod);
            RemoveFileCommand = new RelayCommand<string>(RemoveFileMethod);
            StopAiModelOutputCommand = new RelayCommand(StopAiModelOutputMethod);
            SelectModeCommand = new RelayCommand<string>(SelectModeHandler);
            MoreModeCommand = new RelayCommand<string>(MoreMode);
            CloseSelectedModeCommand = new RelayCommand(CloseSelectedMode);
            GatherSources = _gatherSources;
            // Only fully pulled, non-RAG models are listed, largest first. Unlike RefreshList, no
            // Auto entry is added here.
            var model = ModelVm.Instance.Manager.Models.
                  Where(m => m.State == ModelPullState.Completed && m.Info.IsRagModel == false).
                  OrderByDescending(m => m.Info.Size);

            ObservableCollectionHelper.ReplaceItems(Deepseeks, model);
            // InitModel selects ModelVm's current model. LoadedRepositories is async void, so it
            // finishes after the constructor has returned.
            InitModel();
            LoadedRepositories();
        }

        /// <summary>
        /// 处理模式选择命令
        /// </summary>
        private void SelectModeHandler(string modeName)
        {
            SelectMode(modeName);
        }

        private void RefreshRagHandler(bool issave)
        {
            LoadedRepositories();
        }
        /// <summary>
        /// async void: a failure is not rethrown, since nothing could catch it. The "-1" item is
        /// added on both paths, once, so a "no repository" choice is always offered.
        /// </summary>
        public async void LoadedRepositories()
        {
            try
            {
                // This runs from the constructor, before the window's Loaded initialises the
                // store, so the tables are made here first (InitAsync only creates what is missing).
                await RAGService.InitAsync();
                Repository[] _reps = await RAGService.GetRepositories();
                ObservableCollectionHelper.ReplaceItems(Repositorys, _reps);
                Repositorys.Add(new Repository() { Name = "不关联知识库", Id = "-1" });
                // Every reload, including one triggered by RefreshRagAction, resets the selection
                // to the "-1" entry.
                Repository = Repositorys.FirstOrDefault(x => x.Id.Equals("-1"));

                RaisePropertyChanged("Repositorys");
            }
            catch (Exception)
            {
                // On failure the previous list is kept. The "-1" entry is added only if it is
                // missing, so it is never duplicated.
                if (!Repositorys.Any(x => x.Id.Equals("-1")))
                {
                    Repositorys.Add(new Repository() { Name = "不关联知识库", Id = "-1" });
                }
                Repository = Repositorys.FirstOrDefault(x => x.Id.Equals("-1"));
                RaisePropertyChanged("Repositorys");
            }
        }

        /// <summary>
        /// 初始化模型列表
        /// </summary>
        private void InitModel()
        {

            // Goes through the DeepseekClassItem setter, whose id check means the client is not
            // rebuilt when the model already matches.
            DeepseekClassItem = ModelVm.Instance.CurrentModelItem;
        }
        /// <summary>
        /// 停止AI的输出
        /// </summary>
        private async void StopAiModelOutputMethod()
        {
            // Acts only while AiManager reports a reply in production and the user confirms. It
            // then signals cancellation through AiManager's token source.
            if (AiManager.Instance.InProduction)
            {
                if (await PopupTipHelper.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "正在生成中是否确认取消?"))
                {
                    AiManager.Instance.cts.Cancel();
                }
            }
        }

        /// <summary>
        /// 左侧点击会话后刷新右侧页面
        /// </summary>
        public void RefreshListItem()
        {
            InitModel();

        }

        /// <summary>
        /// 刷新模型
        /// </summary>
        public void RefreshList()
        {
            var model = ModelVm.Instance.Manager.Models.
                  Where(m => m.State == ModelPullState.Completed && m.Info.IsRagModel == false).
                  OrderByDescending(m => m.Info.Size);
            ObservableCollectionHelper.ReplaceItems(Deepseeks, model);
            // Auto is appended last as a pseudo-model. SendMethod recognises it by name and
            // streams from OnlineChatTool instead of AiManager's client.
            Deepseeks.Add(new ModelItem()
            {
                Info = new ModelInfo()
                {
                    Name = "Auto",
                    Id = "Auto",
                }
            });
            // Each refresh selects Auto through the setter, which switches ModelVm whenever Auto's
            // id differs from the current model's id.
            DeepseekClassItem = Deepseeks.FirstOrDefault(x => x.Info.Name.Equals("Auto"));
        }

        /// <summary>
        /// 发送消息命令
        /// </summary>
        public async void SendMethod()
        {
            AnalysisReportHelper.Report_ChatOperation("发送");
            // Declared outside the try so that finally can drop it from chatMessages on every
            // path.
            ChatMessage ragItem = null;
            try
            {
                GatherSourceModel item;

                //如果用户是会员身份跳过
                if (!AppManager.Current.Account.User.IsVip)
                {
                    // Trial gate for non-VIP users, keyed on TrialChatCount in the local store.
                    // With no stored count it stores 1 and the message is sent. In A/B role "a", a
                    // count of 1 adds a VIP tip item, stores 2 and stops without sending, while
                    // any other count asks OpenVipAction and continues only on true. Outside that
                    // role, any count above 0 goes through the same OpenVipAction check.
                    int trialCount;
                    if (AppManager.Current.DataManager.LocalStore.TryGet("TrialChatCount", out trialCount))
                    {
                        if (AppManager.Current.ABTest.IsRole("IsShowVipTipTest_20251225", "a"))
                        {
                            if (trialCount == 1)
                            {
                                item = GatherSourceHelper.Instance.GetVipTipText();
                                GatherSources.Add(item);
                                IsOutput = false;
                                AppManager.Current.DataManager.LocalStore.Set("TrialChatCount", 2); ///更改会员试使用次数
                                // This return, like every early return below, still runs finally,
                                // so ClearTemDataValue sets IsOutput back to true.
                                return;
                            }
                            else
                            {
                                bool res = DeepSeekDeploy.Event.Events.OpenVipAction("试用在线模型");
                                if (!res)
                                    return;
                            }
                        }
                        else
                        {
                            if (trialCount > 0)
                            {
                                bool res = DeepSeekDeploy.Event.Events.OpenVipAction("试用在线模型");
                                if (!res)
                                    return;
                            }

                        }
                    }
                    else
                    {
                        AppManager.Current.DataManager.LocalStore.Set("TrialChatCount", 1); 
                    }
                }




                // With files attached, the user item is built from the file list and the typed
                // text. The file text is then prepended to SendMessage with a newline between
                // them, so it reaches the model while the item built here keeps only the typed
                // text.
                if (UploadedFiles.Count > 0)
                {
                    ObservableCollection<string> files = new ObservableCollection<string>(UploadedFiles);
                    item = GatherSourceHelper.Instance.GetUserInfoGatherFileText(files, SendMessage);
                    if (!string.IsNullOrEmpty(FileMessage))
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append(FileMessage);
                        sb.Append(Environment.NewLine);
                        sb.Append(SendMessage);
                        SendMessage = sb.ToString();
                    }
                }
                else
                {
                    item = GatherSourceHelper.Instance.GetUserInfoGatherText(SendMessage);
                }
                // This check runs after the file text is prepended, so attached files with
                // readable text can be sent without typed text. Otherwise an empty message stops
                // here before anything is added.
                if (string.IsNullOrEmpty(SendMessage))
                    return;
                // The empty AI item is added last, and ReceiveData and SucceedMethod write to
                // GatherSources[Count - 1]. Nothing may be appended after it until the reply ends.
                GatherSources.Add(item);

                var aiItem = GatherSourceHelper.Instance.GetAiGather();
                GatherSources.Add(aiItem);
                ChatMessage User = AiManager.Instance.GetUserMessages(SendMessage);
                AiManager.Instance.chatMessages.Add(User);
                IsOutput = false;
                // RAG context is looked up with the full outgoing text and added after the user
                // message. Because finally removes it again, it applies only to this request.
                if (AiManager.Instance.Repository != null && AiManager.Instance.RAGService != null)
                {
                    ragItem = await AiManager.Instance.GetRagData(SendMessage);
                    if (ragItem != null)
                    {
                        AiManager.Instance.chatMessages.Add(ragItem);
                    }

                }

                // Cleared only after the RAG lookup, which still needed SendMessage.
                SendMessage = "";
                FileMessage = "";
                UploadedFiles.Clear();
                // The Auto entry bypasses AiManager's client. It enumerates the online chat stream
                // on a worker thread, using only the latest user text rather than chatMessages,
                // and then calls SucceedMethod and SucceedAction itself.
                if (DeepseekClassItem.Info.Name.Equals("Auto"))
                {
                    var chatClient= await OnlineChatTool.GetOnlineChat();
                    await Task.Run(() =>
                    {
                        foreach(var chat in chatClient.GetReplyUseStream(User?.Text))
                        {
                            var chatMessage = chat.Message;
                            ReceiveData(chatMessage.Content);
                            AiManager.Instance.MessageAction?.Invoke(chatMessage.Content);
                        }
                    });
                    SucceedMethod();
                    AiManager.Instance.SucceedAction?.Invoke(true);
                }
                else
                {
                    // Other models stream the whole chatMessages history through AiManager, with
                    // ReceiveData called for each chunk and SucceedMethod called on completion.
                    await AiManager.Instance.GetStreamingResponseAsync(
                        AiManager.Instance.IChatClient,
                        AiManager.Instance.chatMessages,
                        ReceiveData, SucceedMethod);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the gate, the RAG lookup or the streaming is reported through
                // SucceedAction as false.
                AiManager.Instance.SucceedAction?.Invoke(false);
            }
            finally
            {
                // The RAG message leaves chatMessages after a failure too.
                if (ragItem != null)
                    AiManager.Instance.chatMessages.Remove(ragItem);
                // Resets the chunk buffer and think flags so the next send starts clean.
                ClearTemDataValue();
            }
        }
        /// <summary>
        /// 移除文件
        /// </summary>
        public async void RemoveFileMethod(string model)
        {
            // The combined file text is rebuilt from the remaining files, because the text of one
            // file cannot be told apart inside FileMessage. A copy of the list is read, since
            // another upload or removal may change it meanwhile.
            UploadedFiles.Remove(model);
            StringBuilder sb = new StringBuilder();
            foreach (var path in UploadedFiles.ToList())
            {
                string msg = await ReadFileToTxt(path);
                if (!string.IsNullOrEmpty(msg))
                {
                    sb.Append(msg);
                    sb.Append(Environment.NewLine);
                }

            }
            // With no files left, FileMessage becomes empty.
            FileMessage = sb.ToString();
        }

        /// <summary>
        /// 上传文件命令
        /// </summary>
        public async void UploadFileMethod()
        {
            AnalysisReportHelper.Report_ChatOperation("上传文件");
            // New text is appended to the existing FileMessage, so earlier uploads are kept.
            if (OpenSelectFile(out var paths))
            {
                StringBuilder sb = new StringBuilder(FileMessage);
                foreach (var path in paths)
                {
                    // Every chosen path is listed, even one whose text comes back empty, such as
                    // an oversized or unreadable file.
                    UploadedFiles.Add(path);
                    string msg = await ReadFileToTxt(path);
                    if (!string.IsNullOrEmpty(msg))
                    {
                        sb.Append(msg);
                        sb.Append(Environment.NewLine);
                    }

                }
                FileMessage = sb.ToString();
            }
           
        }
        /// <summary>
        /// 打开文件对话框
        /// </summary>
        private bool OpenSelectFile(out ObservableCollection<string> paths)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = "选择文件";
            // Multi-select is allowed, with three filters: .doc, .docx and .pdf.
            dialog.Filter = "Doc文件 (*.doc)|*.doc|Docx文件 (*.docx)|*.docx|Pdf文件 (*.pdf)|*.pdf";
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == true)
            {
                paths = new ObservableCollection<string>(dialog.FileNames);
                return true;
            }
            else
            {
                // On cancel an empty list is returned with false, so paths is never null.
                paths = new ObservableCollection<string>();
                return false;
            }
        }
        /// <summary>
        /// 读取文件内容到字符串
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <returns>文件文本</returns>
        public async Task<string> ReadFileToTxt(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }
                string docContent = await OpenFileData(path);
                // Line breaks become spaces and runs of spaces collapse to one, so "a\r\nb   c"
                // becomes "a b c". Any exception, such as a missing file, yields an empty string
                // instead.
                docContent = Regex.Replace(docContent, @"(\r\n|\r|\n)", " ");
                docContent = Regex.Replace(docContent, @"[ ]{2,}", " ");
                return docContent;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 打开文件
        /// </summary>
        /// <returns></returns>
        public async Task<string> OpenFileData(string path)
        {
            FileInfo FileInfo = new FileInfo(path);
            // Files over 1 MiB (1,048,576 bytes) return no text. The extension is lowercased, so
            // ".PDF" is read like ".pdf", and any other extension returns an empty string.
            if (FileInfo.Length > 1024 * 1024)
            {
                return string.Empty;
            }
            switch (FileInfo.Extension.ToLower())
            {
                case ".doc":
                    return await ReadWordDocText(path);
                case ".docx":
                    return await ReadWordDocxText(path);
                case ".pdf":
                    return ReadPdfText(path);
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// 读取Word Docx文件
        /// </summary>
        /// <returns></returns>
        public async Task<string> ReadWordDocxText(string filePath)
        {
            return await DocReadTxtHelper.ReadWordDocxTextAsync(filePath);
        }
        /// <summary>
        /// 读取Doc文件
        /// </summary>
        /// <returns></returns>
        public async Task<string> ReadWordDocText(string filePath)
        {
            return await DocReadTxtHelper.ConvertWordToTextAsync(filePath);
        }
        /// <summary>
        /// 读取PDF文件
        /// </summary>
        /// <returns></returns>
        public string ReadPdfText(string filePath)
        {
            return PdfReadTxtHelper.ReadPdfText(filePath);
        }
        /// <summary>
        /// 清除临时记录
        /// </summary>
        public void ClearTemDataValue()
        {
            // Resets ReceiveData's buffer and think-block flags so the next reply starts fresh,
            // and re-enables input.
            message = "";
            IsThinkModel = false;
            PatternThinkEnd = false;
            IsOutput = true;
            // Setting true and then false raises two notifications, so a binding sees focus
            // requested on every call even though the stored value ends false.
            TextBoxIsFocused = true;
            TextBoxIsFocused = false;
        }


        /// <summary>
        /// 输出完成
        /// </summary>
        public async void SucceedMethod()
        {
            // ReceiveData does not publish until its buffer reaches 10 characters, so a shorter
            // finished reply is written here. For example, a reply "OK" never passed the threshold
            // and is copied now. A null message compares as false and is skipped.
            if (message?.Length < 10)
            {
                GatherSources[GatherSources.Count - 1].ReplyContent = message;
            }


            // The final ReplyContent of the last item becomes the assistant message in
            // chatMessages, so a think block already stripped from it is not kept in the history.
            GatherSources[GatherSources.Count - 1].IsCompleteShow = true;
            string messageTmp = GatherSources[GatherSources.Count - 1].ReplyContent;
            ChatMessage Assistant = AiManager.Instance.GetAssistantMessages(messageTmp);
            AiManager.Instance.chatMessages.Add(Assistant);


            var leftVM = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<AppLeftViewModel>();
            if (leftVM != null && leftVM.conversation != null)
            {
                Conversation currentConversation = leftVM.conversation;
                // A conversation still carrying the default new-chat name, with at least two
                // items, is renamed to the content of its first user-sent item. It is then stamped
                // with the current time and saved, and the grouped list is refreshed.
                if (currentConversation.Name == "新对话" && GatherSources.Count >= 2)
                {
                    var firstUserMessage = GatherSources.FirstOrDefault(x => x.IsLeftPosition == RoleEnum.用户发送);
                    if (firstUserMessage != null && !string.IsNullOrEmpty(firstUserMessage.UserItem?.Content))
                    {
                        string newTitle = firstUserMessage.UserItem.Content;
                        currentConversation.Name = newTitle;
                        currentConversation.Extend1 = newTitle;
                        currentConversation.UpdateAt = DateTime.Now;
                        var conversationListVM = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<ConversationListViewModel>();
                        if (conversationListVM != null)
                        {
                            await conversationListVM.UpdateDBDataAsync(currentConversation);
                            conversationListVM.RefreshGroupedFiles();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 接受后端流返回的数据
        /// </summary>
        public void ReceiveData(string lineText)
        {
            // Chunks accumulate in message, and nothing is shown until it holds 10 characters.
            // This also guarantees that a leading "<think>" tag (7 characters) has fully arrived
            // before the prefix test.
            this.message += lineText;
            if (message.Length < 10)
                return;

            //匹配开头是否<think>
            Match match = Regex.Match(message, @"^<think>");
            // Once the prefix is stripped it no longer matches, so IsThinkModel stays as set by
            // this first match until ClearTemDataValue.
            if (match.Success)
            {
                IsThinkModel = true;
                string pattern = @"^<think>\s*"; // 匹配开头的 <think> 及后续空白
                message = Regex.Replace(message, pattern, "");
            }
            //判断是否深度思考模式
            if (!IsThinkModel)
            {
                // Without a think block the whole buffer is the reply.
                GatherSources[GatherSources.Count - 1].ReplyContent = message;
            }
            else
            {
                //思考模式
                string patternKey = @"</think>";
                // Example: "<think>\nplan</think>Answer" is "plan</think>Answer" after the prefix
                // strip. The lazy match takes "plan</think>", so ThinkContent becomes "plan" and
                // message becomes "Answer", and later chunks extend only the reply.
                Match m2 = Regex.Match(message, patternKey);
                if (m2.Success)
                {
                    //匹配思考内容
                    string pattern = @"[\s\S]*?</think>";
                    m2 = Regex.Match(message, pattern);
                    if (m2.Success)
                    {
                        string result = m2.Value;
                        result = Regex.Replace(result, patternKey, "");
                        GatherSources[GatherSources.Count - 1].ThinkContent = result;

                        //去掉思考内容
                        message = Regex.Replace(message, pattern, "", RegexOptions.Singleline);
                        GatherSources[GatherSources.Count - 1].ReplyContent = message;
                    }

                    // Stays true for the rest of this reply, so later chunks go to ReplyContent.
                    PatternThinkEnd = true;
                }
                //未思考完
                if (!PatternThinkEnd)
                {
                    // Until the closing tag arrives, the whole buffer is shown as thinking.
                    GatherSources[GatherSources.Count - 1].ThinkContent = message;
                }
                else
                {
                    //思考完毕
                    GatherSources[GatherSources.Count - 1].ReplyContent = message;
                }
            }
        }
    }
}
