/*
 * Backs the chat start page. It holds the draft message, the picked files with their extracted
 * text, the chat-mode picker and the model choice. Picking files opens a dialog, reads each .doc,
 * .docx or .pdf of up to 1 MiB as flat text, and appends that text to FileMessage. Sending checks
 * a trial limit and copies the message, files and text onto the shared SendUserMessageViewModel
 * before calling its SendMethod. Mode changes set a local icon and hint and are then passed to
 * that same model. ContentViewModel wraps a list of sources with commands to copy a Markdown view
 * and to open the VIP prompt.
 */
using CustomControls.Controls;
using DeepSeekDeploy.Analysis;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using DeepSeekDeploy.Event;
using DeepSeekDeploy.Resources.Helper;
using AiHub.Models;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using DeepSeekDeployModels.Models;
using Common.Ai;
using DeepSeekDeployModels.Helper;

namespace DeepSeekDeploy.Controls.Models
{
    public class AppRightViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public ObservableCollection<string> UploadedFiles { get; set; } = new ObservableCollection<string>();
        public ICommand SendCommand { get; set; }
        public ICommand UploadFileCommand { get; set; }
        public ICommand RemoveFileCommand { get; set; }
        public ICommand HotTopicCommand { get; set; }
        public ICommand OpenAgentCommand { get; set; }
        public ICommand AgentCommand { get; set; }


        public ICommand SelectModeCommand { get; set; }
        public ICommand MoreModeCommand { get; set; }
        public ICommand CloseSelectedModeCommand { get; set; }

        private bool _isModeSelectionVisible = true;
        public bool IsModeSelectionVisible
        {
            get => _isModeSelectionVisible;
            set
            {
                _isModeSelectionVisible = value;
                RaisePropertyChanged(() => IsModeSelectionVisible);
            }
        }

        private string _selectedModeIcon;
        public string SelectedModeIcon
        {
            get { return _selectedModeIcon; }
            set
            {
                _selectedModeIcon = value;
                RaisePropertyChanged(() => SelectedModeIcon);
            }
        }

        private string _selectedModeName;
        public string SelectedModeName
        {
            get { return _selectedModeName; }
            set
            {
                _selectedModeName = value;
                RaisePropertyChanged(() => SelectedModeName);
            }
        }

        private bool _IsShowDialogue = false;
        public bool IsShowDialogue
        {
            get { return _IsShowDialogue; }
            set { _IsShowDialogue = value; RaisePropertyChanged(() => IsShowDialogue); }
        }

        private string _sendMessage;
        public string SendMessage
        {
            get { return _sendMessage; }
            set
            {
                _sendMessage = value;
                RaisePropertyChanged(() => SendMessage);
            }
        }

        /// <summary>
        /// The same default hint literal is also assigned in PromptWordChangedHandle and
        /// CloseSelectedMode, so a change to it must be made in all three places.
        /// </summary>
        private string defaultText = "请输入内容，【Shift】+【回车】可换行输入";
        public string DefaultText
        {
            get { return defaultText; }
            set
            {
                defaultText = value;
                RaisePropertyChanged(() => DefaultText);
            }
        }

        private bool _IsDataloading = false;
        public bool IsDataloading
        {
            get { return _IsDataloading; }
            set { _IsDataloading = value; RaisePropertyChanged(() => IsDataloading); }
        }

        public string FileMessage { get; set; }
        public ObservableCollection<ModelItem> Deepseeks { get; set; }
        private ModelItem _DeepseekClass;
        /// <summary>
        /// The setter switches the global current model and rebuilds the AI client only when the
        /// new item's Info.Id differs from the current one. Picking the same model again just
        /// stores it and raises the change. A null value is stored without touching the global
        /// state. The setter reads ModelVm.Instance.CurrentModelItem.Info, so that item must
        /// already be set.
        /// </summary>
        public ModelItem DeepseekClassItem
        {
            get { return _DeepseekClass; }
            set
            {
                _DeepseekClass = value;
                if (value != null)
                {
                    if (value.Info.Id != ModelVm.Instance.CurrentModelItem.Info.Id)
                    {
                        ModelVm.Instance.CurrentModelItem = value;
                        AiManager.Instance.UpdateModelClient(ModelVm.Instance.CurrentModelItem.Info.Name);
                    }
                }
                RaisePropertyChanged(() => DeepseekClassItem);
            }
        }

        public SendUserMessageViewModel SendModel;
        public AppRightViewModel(SendUserMessageViewModel _SendModel)
        {
            SendModel = _SendModel;

            // Removing the handler before adding it leaves at most one subscription of this
            // handler from this instance.
            GlobalConfig.PromptWordChanged -= PromptWordChangedHandle;
            GlobalConfig.PromptWordChanged += PromptWordChangedHandle;

            SendCommand = new GalaSoft.MvvmLight.Command.RelayCommand(SendMethod);
            UploadFileCommand = new GalaSoft.MvvmLight.Command.RelayCommand(UploadFileMethod);
            RemoveFileCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(RemoveFileMethod);
            HotTopicCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(HotTopic);
            AgentCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(Agent);
            OpenAgentCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OpenAgent);
            SelectModeCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(SelectMode);
            MoreModeCommand = new GalaSoft.MvvmLight.Command.RelayCommand<string>(MoreMode);
            CloseSelectedModeCommand = new GalaSoft.MvvmLight.Command.RelayCommand(CloseSelectedMode);

            // Deepseeks holds the same collection object as SendModel, so additions there show up
            // here. The next assignment goes through the setter, so it can switch the global
            // model.
            Deepseeks = SendModel.Deepseeks;
            DeepseekClassItem = SendModel.DeepseekClassItem;
        }

        private void OpenAgent()
        {
            DeepSeekDeploy.Event.Events.OpenAgentAction?.Invoke();
        }

        private void Agent(string agentName)
        {
            // Agents are matched by exact name and the first match wins. An unknown name does
            // nothing.
            var agent = GlobalConfig.Agents.FirstOrDefault(a => a.Name == agentName);
            if (agent != null)
            {
                Events.NewAgentDialogueAction?.Invoke(agent);
            }
        }

        private void PromptWordChangedHandle(string promptWord, string agentName, string agentDescription)
        {
            // A null, empty or default prompt word restores the default hint. Any other prompt
            // word shows the agent, for example name "A" and description "B" give "A - B".
            if (string.IsNullOrEmpty(promptWord) || promptWord.Equals(GlobalConfig.DefaultPromptWord))
            {
                DefaultText = "请输入内容，【Shift】+【回车】可换行输入";
            }
            else
            {
                DefaultText = $"{agentName} - {agentDescription}";
            }
        }

        //热点内容一键发送功能
        private void HotTopic(string content)
        {
            // This only fills the input box. Sending still goes through SendCommand.
            SendMessage = content;
        }

        private void SelectMode(string modeName)
        {
            // The steps run in this order: report the usage, start a new dialogue, set the local
            // mode state and hint, then pass the mode on to SendModel.
            if (string.IsNullOrEmpty(modeName)) return;
            AnalysisReportHelper.Report_ChatFunctionCount(modeName);
            Event.Events.NewAgentDialogueAction?.Invoke("新对话");
            SelectedModeName = modeName;
            IsModeSelectionVisible = false;
            // 设置模式对应的图标和暗示文案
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
                default:
                    // A mode not listed above gets no icon and a hint with its name inserted into
                    // it.
                    SelectedModeIcon = "";
                    DefaultText = $"请输入{modeName}相关内容...";
                    break;
            }
            SendModel.SelectMode(modeName, true);
        }

        private async void MoreMode(string modeName)
        {
            if (string.IsNullOrEmpty(modeName)) return;
            // Unlike SelectMode, this changes no mode state. It only reports the click and shows a
            // popup.
            AnalysisReportHelper.Report_ChatFunctionCount(modeName);
            await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "功能正在开发中，敬请期待！");
        }

        /// <summary>
        /// Puts the mode picker back and restores the default hint, here and on SendModel.
        /// </summary>
        private void CloseSelectedMode()
        {
            IsModeSelectionVisible = true;
            SelectedModeName = string.Empty;
            SelectedModeIcon = string.Empty;
            DefaultText = "请输入内容，【Shift】+【回车】可换行输入";
            // Clears the mode on SendModel as well, so both views return to the picker together.
            SendModel.CloseSelectedMode();
        }

        public void ClearMessage()
        {
            // Resets the input and shows the picker again, but leaves the selected mode name and
            // icon and the uploaded files as they are.
            SendMessage = "";
            IsShowDialogue = false;
            IsModeSelectionVisible = true;
        }

        public void SendMethod()
        {
            // The limit applies only to non-VIP users whose store holds a TrialChatCount of 2 or
            // more. If the key is missing, the check passes. The count is not changed here.
            if (!Torlavex.AppBase.AppManager.Current.Account.User.IsVip &&
            Torlavex.AppBase.StoreEx.TryGet<int>(Torlavex.AppBase.AppManager.Current.DataManager.LocalStore, "TrialChatCount", out int num) && num >= 2)
            {
                // OpenVipAction is called without a null check. Sending stops when it returns
                // false and continues when it returns true.
                bool isVipOpened = DeepSeekDeploy.Event.Events.OpenVipAction("试用在线模型");
                if(!isVipOpened)
                {
                    return;

                }
            }

            // The limit check runs before this empty-message check, so even an empty send can open
            // the VIP prompt. On an empty message the attached files stay attached.
            if (string.IsNullOrEmpty(SendMessage))
            {
                return;
            }
            IsShowDialogue = true;

            // SendModel gets a copy of the file list; the start page's own files and their text
            // are cleared once sent, so the next new chat starts without them.
            SendModel.UploadedFiles = new ObservableCollection<string>(UploadedFiles);
            // All values must be on SendModel before SendModel.SendMethod runs, since that method
            // uses them. SendMessage is not cleared here.
            SendModel.FileMessage = FileMessage;
            SendModel.SendMessage = SendMessage;
            SendModel.SendMethod();
            UploadedFiles.Clear();
            FileMessage = "";
        }


        /// <summary>
        /// FileMessage is rebuilt from the files that remain, reading each one again, because the
        /// text is stored as one joined string and a single file's part cannot be cut out of it.
        /// The files are read from a copy of the list, which another upload or removal may change
        /// meanwhile.
        /// </summary>
        public async void RemoveFileMethod(string model)
        {
            // Remove deletes only the first matching path. If the path is not in the list, the
            // text is still rebuilt from every file.
            UploadedFiles.Remove(model);
            StringBuilder sb = new StringBuilder();
            foreach (string path in UploadedFiles.ToList())
            {
                string content = await ReadFileToTxt(path);
                if (!string.IsNullOrEmpty(content))
                {
                    sb.Append(content);
                    // A newline separates the text of each file, because each file's own line
                    // breaks were already turned into spaces.
                    sb.Append(Environment.NewLine);
                }
            }
            FileMessage = sb.ToString();
        }

        public async void UploadFileMethod()
        {
            AnalysisReportHelper.Report_ChatOperation("上传文件");
            if (OpenSelectFile( out ObservableCollection<string> paths))
            {
                // The builder starts from the current FileMessage, so new text is appended after
                // earlier uploads. A null FileMessage starts it empty.
                StringBuilder sb = new StringBuilder(FileMessage);
                foreach (string path in paths)
                {
                    // The path is added before the file is read, so a file that yields no text
                    // (too large, unsupported or unreadable) still appears in the list. Picking
                    // the same file twice adds its path and its text twice.
                    UploadedFiles.Add(path);
                    // Files are read one after another, in the order they were picked.
                    string content = await ReadFileToTxt(path);
                    if (!string.IsNullOrEmpty(content))
                    {
                        sb.Append(content);
                        sb.Append(Environment.NewLine);
                    }
                }
                FileMessage = sb.ToString();
            }
        }

        public async Task<string> ReadFileToTxt(string path)
        {
            // Any exception during reading, such as a missing file, gives an empty string, so that
            // file adds no text.
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    return string.Empty;
                }
                var docContent = await OpenFileData(path);
                // Each line break becomes a space, and then runs of two or more spaces shrink to
                // one. For example "a\r\n\r\nb" becomes "a  b" and then "a b". Tabs are left as
                // they are.
                docContent = System.Text.RegularExpressions.Regex.Replace(docContent, @"(\r\n|\r|\n)", " ");
                docContent = System.Text.RegularExpressions.Regex.Replace(docContent, @"[ ]{2,}", " ");
                return docContent;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        private bool OpenSelectFile(out ObservableCollection<string> paths)
        {
            OpenFileDialog file = new OpenFileDialog();
            file.Title = "选择文件";
            // The filter offers three choices, each for a single extension, and more than one file
            // can be picked.
            file.Filter = "Doc文件 (*.doc)|*.doc|Docx文件 (*.docx)|*.docx|Pdf文件 (*.pdf)|*.pdf";
            file.Multiselect = true;
            if (file.ShowDialog() == true)
            {
                paths = new ObservableCollection<string>(file.FileNames);
                return true;
            }
            // On cancel, the out value is an empty collection, not null.
            paths = new ObservableCollection<string>();
            return false;
        }

        public async Task<string> OpenFileData(string path)
        {
            FileInfo fileInfo = new FileInfo(path);
            // Files larger than 1,048,576 bytes return empty text, which looks the same as an
            // unsupported type. FileInfo.Length throws for a missing file, and ReadFileToTxt
            // catches that.
            if (fileInfo.Length > 1024 * 1024)
            {
                return string.Empty;
            }
            // The extension is lowercased, so ".DOCX" also matches.
            switch (fileInfo.Extension.ToLower())
            {
                case ".doc":
                    return await ReadWordDocText(path);
                case ".docx":
                    return await ReadWordDocxText(path);
                case ".pdf":
                    // PDF text is read synchronously, unlike the Word formats.
                    return ReadPdfText(path);
                default:
                    return string.Empty;
            }
        }

        public async Task<string> ReadWordDocxText(string filePath)
        {
            return await DocReadTxtHelper.ReadWordDocxTextAsync(filePath);
        }

        public async Task<string> ReadWordDocText(string filePath)
        {
            return await DocReadTxtHelper.ConvertWordToTextAsync(filePath);
        }

        public string ReadPdfText(string filePath)
        {
            return PdfReadTxtHelper.ReadPdfText(filePath);
        }


    }


    /// <summary>
    /// Backs a piece of answer content. GatherSources is the same collection object the caller
    /// passes in.
    /// </summary>
    public class ContentViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        public ObservableCollection<GatherSourceModel> GatherSources { get; set; }

        public ICommand CopyCommand { get; }
        public ICommand BuyVipCommand { get; }
        public bool IsEvritraIntermodel { get; set; } = false;
        public bool IsQh360Sem { get; set; } = false;
       
        public ContentViewModel(ObservableCollection<GatherSourceModel> _gatherSources)
        {
            CopyCommand = new GalaSoft.MvvmLight.Command.RelayCommand<object>(CopyMethod);
            BuyVipCommand = new GalaSoft.MvvmLight.Command.RelayCommand(OnBuyVip);
       
            GatherSources = _gatherSources;
        }
        private void OnBuyVip()
        {

          // OpenVipAction is called without a null check, and its result is ignored.
          DeepSeekDeploy.Event.Events.OpenVipAction("Vip次数用尽提示点击购买弹出");

        }

        private void CopyMethod(object parameter)
        {
            // Only a MarkdownScrollViewer is handled, and any other parameter does nothing. The
            // whole content is selected before it is copied, so the view is left fully selected.
            if (parameter is MarkdownScrollViewer control)
            {
                control.SelectAll();
                control.CopyToClipboard();
            }
        }
    }
}
