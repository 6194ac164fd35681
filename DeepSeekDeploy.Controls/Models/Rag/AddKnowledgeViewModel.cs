/*
 * Backs the add-knowledge dialog by collecting a knowledge name and, optionally, one file path
 * picked in a Windows open-file dialog. It returns both as the tuple Result. Confirm returns
 * (KnowledgeName, FilePath), while Cancel and Close both return two empty strings. All three then
 * invoke CloseAction if one is assigned. RepositoryListViewModel reads an empty name as a cancel
 * and treats the second element as an optional file to import.
 */
using System;
using System.IO;
using System.Windows.Input;

using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

using HandyControl.Tools.Extension;



namespace DeepSeekDeploy.Controls.Models.Rag
{
    public class AddKnowledgeViewModel : ViewModelBase, IDialogResultable<(string, string)>
    {
        public static readonly string[] _allowedExtensions = { ".txt", ".json", ".md", ".doc", ".docx", ".pdf" };

        private string _KnowledgeName;
        private string _FileName;

        public ICommand CloseCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ConfirmCommand { get; set; }
        public ICommand AddFileCommand { get; set; }

        public (string, string) Result { get; set; }
        public Action CloseAction { get; set; }

        public string KnowledgeName
        {
            get { return _KnowledgeName; }
            set { _KnowledgeName = value; RaisePropertyChanged(nameof(KnowledgeName)); }
        }

        /// <summary>
        /// True while no file has been chosen, meaning _FileName is null, empty or whitespace. The
        /// FileName setter raises this property too, so both bindings update together.
        /// </summary>
        public bool IsShowFileName
        {
            get
            {
                return string.IsNullOrWhiteSpace(_FileName);
            }
        }
        public string FileName
        {
            get { return _FileName; }
            set { _FileName = value; RaisePropertyChanged(nameof(FileName)); RaisePropertyChanged(nameof(IsShowFileName)); }
        }

        public string FilePath { get; set; }

        #region 构造初始化

        public AddKnowledgeViewModel()
        {
            CloseCommand = new RelayCommand(CloseMethod);
            CancelCommand = new RelayCommand(CancelMethod);
            ConfirmCommand = new RelayCommand(ConfirmMethod);
            AddFileCommand = new RelayCommand(AddFileMethod);
        }


        #endregion


        #region 界面操作
        public void ConfirmMethod()
        {
            // FilePath is null if no file was picked, so the second element can be null rather
            // than empty. The caller tests it with IsNullOrWhiteSpace.
            Result = (KnowledgeName, FilePath);
            CloseAction?.Invoke();
        }

        public void CancelMethod()
        {
            Result = (string.Empty, string.Empty);
            CloseAction?.Invoke();
        }

        public void CloseMethod()
        {
            Result = (string.Empty, string.Empty);
            CloseAction?.Invoke();
        }

        public void AddFileMethod()
        {
            if (OpenSelectFile(out string path))
            {
                SetFilePath(path);
            }
        }
        /// <summary>
        /// A blank path is ignored and any earlier selection is kept. Otherwise the full path is
        /// stored and only the file's own name is shown, so C:\a\notes.md gives FileName notes.md.
        /// </summary>
        public void SetFilePath(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
                return;

            FilePath = path;
            FileInfo fileInfo = new FileInfo(path);
            FileName = fileInfo.Name;
        }

        private bool OpenSelectFile(out string path)
        {
            path = "";
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "选择一个文件";
            // Filter entries alternate a label and a pattern, separated by '|', giving six
            // single-extension choices. The first one, *.txt, is selected when the dialog opens,
            // so only one type is listed at a time.
            openFileDialog.Filter = "文本文件 (*.txt)|*.txt|(*.json)|*.json|(*.md)|*.md|Doc文件 (*.doc)|*.doc|Docx文件 (*.docx)|*.docx|Pdf文件 (*.pdf)|*.pdf";
            openFileDialog.Multiselect = false;
            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                path = openFileDialog.FileName;
                return true;
            }
            else return false;
        }

        #endregion


    }
}
