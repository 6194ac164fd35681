/*
 * Drives the knowledge-base page. It lists repositories and the documents of the selected one,
 * adds and deletes both through IRAGService, and queues documents for embedding on a shared
 * AsyncTaskQueue. LoadedMethod and RefreshRepositories reload every repository with its document
 * count, select the first one, then let DocListMethod fill Docs. New files go through AddFileData,
 * which checks the embedding model and the service, extracts text with OpenFileData, stores a Doc
 * in Wait status and queues it. RagDocs records the ids already queued and is locked because both
 * a Task.Run loop and embedding callbacks touch it. UpdateDocState writes reported statuses back
 * into Docs.
 */
using DeepSeekDeploy.Analysis;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

using HandyControl.Tools.Extension;

using Torlavex.AI.RAG;
using Torlavex.AI.RAG.Entities;
using Torlavex.AI.RAG.Models;
using Torlavex.AppBase;

using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using AiHub;
using Torlavex.Json;
using Common.Ai;

using DeepSeekDeployModels.Helper;

using DeepSeekDeploy.Resources.Helper;

using RAG = Torlavex.AI.RAG;


namespace DeepSeekDeploy.Controls.Models.Rag
{
    public class RepositoryListViewModel : ViewModelBase
    {
        /// <summary>
        /// Both flags are computed on every read and raise no notification of their own.
        /// RefreshData raises them after the collections change, and AddFileData also raises
        /// DocsCount.
        /// </summary>
        public bool RepositoriesCount
        {
            get { return Repositories.Count > 0; }
        }

        public bool DocsCount
        {
            get { return Docs.Count > 0; }
        }

        RAG.Entities.Repository _Repository;
        public RAG.Entities.Repository Repository
        {
            get { return _Repository; }
            set
            {
                // Null and the current instance are ignored, so assigning FirstOrDefault() on an
                // empty list keeps the previous repository and raises no change.
                if (value != _Repository && value != null)
                {
                    _Repository = value;
                    RaisePropertyChanged(nameof(Repository));
                }
            }
        }

        Doc _doc;
        public Doc DocItem
        {
            get { return _doc; }
            set { _doc = value; RaisePropertyChanged(nameof(DocItem)); }
        }

        public ObservableCollection<RAG.Entities.Repository> Repositories { get; set; } = new ObservableCollection<RAG.Entities.Repository>();

        /// <summary>
        /// Docs mirrors the selected repository's documents for the view. RagDocs holds the docs
        /// already handed to the embedding queue, matched by Id, and is only read or changed under
        /// lock(RagDocs).
        /// </summary>
        public ObservableCollection<Doc> Docs { get; set; } = new ObservableCollection<Doc>();
        public List<RAG.Entities.Doc> RagDocs { get; set; } = new List<RAG.Entities.Doc>();

        private IRAGService RAGService { get; set; }



        public ICommand AddRepositoryCommand { get; set; }//添加知识库
        public ICommand DeleteRepositoryCommand { get; set; }//删除知识库

        public ICommand AddFileCommand { get; set; }
        public ICommand DeleteDocCommand { get; set; }//删除文档

        public ICommand LoadedCommand { get; set; }
        public ICommand SelectRepositoryCommand { get; set; }
        public ICommand StartVectorCommand { get; set; }

        public Action AddRagAction { get; set; }
        public Action AnewBindAction { get; set; }

        /// <summary>
        /// Embedding jobs are enqueued here rather than awaited, so the commands return before
        /// embedding finishes.
        /// </summary>
        AsyncTaskQueue Queue { get; set; }

        public RepositoryListViewModel()
        {
            // Both IRAGService and AsyncTaskQueue must be registered in SimpleIoc before this
            // constructor runs.
            RAGService = SimpleIoc.Default.GetInstance<IRAGService>();


            LoadedCommand = new RelayCommand(LoadedMethod);
            SelectRepositoryCommand = new RelayCommand(SelectRepositoryMethod);
            AddFileCommand = new RelayCommand(AddFileMethod);
            AddRepositoryCommand = new RelayCommand(AddRepositoryMethod);

            // These typed commands receive the clicked row's Doc or Repository as the command
            // parameter.
            StartVectorCommand = new RelayCommand<Doc>(StartVectorMethod);
            DeleteRepositoryCommand = new RelayCommand<RAG.Entities.Repository>(DeleteRepositoryMethod);
            DeleteDocCommand = new RelayCommand<Doc>(DeleteDocMethod);

            Queue = SimpleIoc.Default.GetInstance<AsyncTaskQueue>();
        }



        private async void DeleteDocMethod(Doc doc)
        {
            // A doc that is being embedded cannot be removed. Only a prompt is shown, and the
            // method returns whatever the user answers.
            if (doc.Status == DocStatus.Vectorizing)
            {
                await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "该文档正在向量化中，不允许删除！");
                return;
            }

            if (await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "是否确认删除此文档?"))
            {
                try
                {

                    AnalysisReportHelper.Report_RagModelOperation("删除文档");
                    // The service delete runs first. Docs and the count change only if it
                    // succeeds; otherwise the catch shows the exception message.
                    await RAGService.DeleteDocAsync(doc.Id);
                    Docs.Remove(doc);
                    // DocCount is set from the local list rather than decremented, so it always
                    // matches what is shown.
                    Repository.DocCount = Docs.Count;
                    RefreshData();
                }
                catch (Exception e)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "删除失败：" + e.Message);
                }
            }
        }

        private async void DeleteRepositoryMethod(RAG.Entities.Repository repository)
        {
            if (await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "是否确认删除此知识库?删除后将无法恢复！"))
            {

                AnalysisReportHelper.Report_RagModelOperation("删除知识库");
                try
                {
                    // Nothing is removed locally unless the service delete succeeds.
                    await RAGService.DeleteRepositoryAsync(repository.Id);
                    Repositories.Remove(repository);
                    RaisePropertyChanged(nameof(Repositories));
                    DeepSeekDeploy.Event.Events.RefreshRagAction?.Invoke(true);
                    // The setter ignores null, so when the last knowledge base is deleted the
                    // selection and its documents are cleared here; then the list is reloaded.
                    if (Repositories.Count > 0)
                    {
                        Repository = Repositories.FirstOrDefault();
                    }
                    else
                    {
                        _Repository = null;
                        RaisePropertyChanged(nameof(Repository));
                        Docs.Clear();
                    }
                    // With no repository left, DocListMethod skips the fetch and only raises the
                    // change notifications.
                    await DocListMethod();
                }
                catch (Exception e)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowConfirm(LanguageHelper.ShowMainWindowName, "删除失败：" + e.Message);
                }
            }
        }
        private async void StartVectorMethod(Doc doc)
        {
            // Only docs in Wait status can be queued; Vectorizing and Vectorized docs are ignored.
            if (doc == null || doc.Status != DocStatus.Wait)
                return;

            // Only shown Docs already in Vectorizing count toward the limit. With 0 to 2 of them
            // the doc is queued; with 3 or more the request is refused. Queued docs keep Wait
            // status until their callback reports a new one, so they do not count.
            var list = Docs.Where(e => e.Status == DocStatus.Vectorizing).ToList();
            if (list.Count > 2)
            {
                await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "向量化对象数据已达到最大值，请等待处理完后再操作", "");
                return;
            }

            try
            {
                // AddTaskQueue only enqueues the job. Embedding errors happen later inside the
                // queued task, outside this try.
                AddTaskQueue(doc);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Called from the embedding callback with the doc id and its new status. The removal from
        /// RagDocs sits inside the same existence check, so it happens only when the id is present
        /// in the currently shown Docs.
        /// </summary>
        private void UpdateDocState(string ID, DocStatus docStatus)
        {
            bool isExist = Docs.Any(e => e.Id == ID);
            if (isExist)
            {
                Doc doc = Docs.Where(e => e.Id == ID).ToList().FirstOrDefault();
                if (doc != null)
                {
                    doc.Status = docStatus;

                }
                // Once embedded the entry leaves RagDocs so the same id may be queued again later.
                // Removal is by id, since RagDocs may hold another instance than Docs.
                if (docStatus == DocStatus.Vectorized)
                {
                    lock (RagDocs)
                    {
                        RagDocs.RemoveAll(w => w.Id == ID);
                    }
                }
            }
        }


        /// <summary>
        /// Does the same reload as LoadedMethod but neither clears RagDocs nor requeues docs left
        /// in Vectorizing.
        /// </summary>
        public async void RefreshRepositories()
        {

            var items = await RAGService.GetRepositories();

            // Counts are fetched one repository at a time on a pool thread. A failed fetch records
            // 0 instead of ending the loop, and the list is replaced only after every count is
            // set.
            await Task.Run(async () =>
            {

                foreach (var item in items)
                {
                    try
                    {
                        Doc[] docItems = await RAGService.GetDocsAsync(item.Id);
                        item.DocCount = docItems.Length;
                    }
                    catch (Exception)
                    {
                        item.DocCount = 0;
                    }
                }
            });
            // This runs after the await resumes on the caller's context, so the bound collection
            // is changed there rather than on the pool thread.
            Repositories.ReplaceItems(items);
            RaisePropertyChanged(nameof(Repositories));
            Repository = Repositories.FirstOrDefault();

            await DocListMethod();
        }

        public async void LoadedMethod()
        {
            var items = await RAGService.GetRepositories();
            // Clearing first lets docs queued during an earlier load be queued again now.
            lock (RagDocs)
            {
                RagDocs.Clear();
            }
            await Task.Run(async () =>
            {

                foreach (var item in items)
                {
                    try
                    {
                        RAG.Entities.Doc[] docItems = await RAGService.GetDocsAsync(item.Id);
                        item.DocCount = docItems.Length;
                        List<Doc> Vectorizings = docItems.Where(m => m.Status == DocStatus.Vectorizing).ToList();

                        // Documents left in the Vectorizing state are queued again; this runs on
                        // the worker thread, so AddTaskQueue locks RagDocs.
                        StartDocStatus(Vectorizings);
                    }
                    catch (Exception)
                    {
                        item.DocCount = 0;
                    }
                }
            });
            Repositories.ReplaceItems(items);
            RaisePropertyChanged(nameof(Repositories));
            // If the service returns no repositories, the setter keeps the previous selection and
            // DocListMethod fetches that repository's docs.
            Repository = Repositories.FirstOrDefault();

            await DocListMethod();
        }

        /// <summary>
        /// Replaces Docs with the selected repository's documents. With no selection, Docs is left
        /// as it is. Exceptions from GetDocsAsync reach the caller.
        /// </summary>
        public async Task DocListMethod()
        {

            if (Repository != null)
            {
                var docItems = await RAGService.GetDocsAsync(Repository.Id);
                Docs.ReplaceItems(docItems);
            }

            RefreshData();
        }

        /// <summary>
        /// Raises all four properties so the two count flags, which are computed on read, are
        /// evaluated again in the view.
        /// </summary>
        public void RefreshData()
        {
            RaisePropertyChanged(nameof(Repositories));
            RaisePropertyChanged(nameof(Docs));
            RaisePropertyChanged(nameof(RepositoriesCount));
            RaisePropertyChanged(nameof(DocsCount));
        }

        public async Task<bool> GetServiceState()
        {
            // A prompt is shown and false is returned when the model manager's service info
            // reports that no service exists.
            bool IsExistServiceModel = ModelVm.Instance.Manager.ServiceInfo.IsExists;

            if (!IsExistServiceModel)
            {
                await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "模型服务未正常启动，请重启电脑后再试。", "");
                return false;
            }
            return true;


        }

        public async Task<bool> GetRagState()
        {
            // True when any model in the "Rag-Model" group has reached Complete. String.Equals
            // compares ordinally, so the group name must match case exactly.
            bool IsExistRagModel = ModelVm.Instance.Manager.Models.Where(w => w.State == ModelPullState.Complete && w.Info.Group.Equals("Rag-Model")).Count() > 0;
            if (!IsExistRagModel)
            {
                await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "未检测到模型，请下载知识库向量模型后再使用。", "前往下载");
                return false;
            }
            return true;
        }

        private async void AddRepositoryMethod()
        {
            AnalysisReportHelper.Report_RagModelOperation("添加知识库");

            // Non-VIP users never reach the dialog. If OpenRagVipAction returns true the
            // other-model dialog is opened, and in either case the method returns.
            if (!AppManager.Current.Account.User.IsVip)
            {
                bool res = DeepSeekDeploy.Event.Events.OpenRagVipAction.Invoke("知识库");
                if (!res)
                    return;

                DeepSeekDeploy.Event.Events.OpenOtherModelDialogAction?.Invoke(true);

                return;
            }


            // The model check runs before the service check, and a missing model also opens the
            // other-model dialog.
            bool IsExistRagModel = await GetRagState();
            if (!IsExistRagModel) { DeepSeekDeploy.Event.Events.OpenOtherModelDialogAction?.Invoke(true); return; }

            bool IsExistServiceModel = await GetServiceState();
            if (!IsExistServiceModel) return;




            // Awaits the (name, path) tuple from AddKnowledgeView. AnewBindAction runs after every
            // close, including Cancel and Close.
            var item = await HandyControl.Controls.Dialog.Show<Controls.Views.Rag.AddKnowledgeView>(LanguageHelper.ShowMainWindowName).GetResultAsync<(string, string)>();
            AnewBindAction?.Invoke();

            // An empty name is what AddKnowledgeViewModel returns for Cancel and Close.
            if (String.IsNullOrEmpty(item.Item1))
            {
                return;
            }


            // The chunk sizes (MaxTokens 450, OverlapTokens 50), the tokenizer and the vectorizer
            // configs are serialized into the repository's ModelCfg as JSON.
            ModelConfig modelConfig = new ModelConfig()
            {
                TextTokenSpliterConfigInstance = new SimpleTextTokenSpliterConfig() { MaxTokens = 450, OverlapTokens = 50 },//使用TextTokenSpliter
                TokenizerConfigInstance = AiManager.Instance.huggingFaceTokenizer,
                VectorizerConfigInstance = AiManager.Instance.openAITextVectorizer//使用OpenAI的文本向量化
            };

            // The EmbedName prefix uses "HH", the 24-hour clock; the name is appended after the
            // prefix.
            RAG.Entities.Repository repository = new RAG.Entities.Repository()
            { Name = item.Item1, Description = item.Item1, EmbedName = DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + item.Item1, ModelCfg = modelConfig.ToJson() }.Init();
            try
            {
                // On failure nothing is added locally and no file import follows.
                await RAGService.AddRepository(repository);
            }
            catch (Exception)
            {
                await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "添加知识失败", "");
                return;
            }

            DeepSeekDeploy.Event.Events.RefreshRagAction?.Invoke(true);
            Repositories.Add(repository);
            // Selecting the new repository makes AddFileData below store the file under its Id.
            Repository = repository;

            AddRagAction?.Invoke();

            // The file is optional; a blank second element ends the flow once the repository
            // exists.
            if (string.IsNullOrWhiteSpace(item.Item2)) return;
            await AddFileData(item.Item2);
        }

        public async Task AddFileData(string path)
        {
            bool IsExistRagModel = false;
            try
            {
                // AddFileData repeats the model and service checks because AddFileMethod calls it
                // after checking only the VIP flag.
                IsExistRagModel = await GetRagState();
                if (!IsExistRagModel) { DeepSeekDeploy.Event.Events.OpenOtherModelDialogAction?.Invoke(true); return; }

                bool IsExistServiceModel = await GetServiceState();
                if (!IsExistServiceModel) return;


                if (String.IsNullOrEmpty(path))
                {
                    return;
                }

                string docContent = await OpenFileData(path);
                // A file with no text (over 1 MiB, or empty) is not added.
                if (string.IsNullOrEmpty(docContent))
                {
                    await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "添加文档失败", "");
                    return;
                }

                // Line breaks of any style become spaces, then runs of two or more spaces collapse
                // to one, so "a\r\n\r\nb" becomes "a  b" and then "a b". Tabs are left unchanged.
                docContent = Regex.Replace(docContent, @"(\r\n|\r|\n)", " ");
                docContent = Regex.Replace(docContent, @"[ ]{2,}", " ");

                FileInfo fileInfo = new FileInfo(path);
                // DocType keeps the extension with its dot, such as ".md", while Name drops it. A
                // null Repository here throws into the outer catch, which shows the failure
                // prompt.
                RAG.Entities.Doc doc = new RAG.Entities.Doc()
                {
                    Name = Path.GetFileNameWithoutExtension(path),
                    Content = docContent,
                    RepositoryId = Repository.Id,
                    DocType = Path.GetExtension(path),
                    Status = DocStatus.Wait,
                    FileSize = fileInfo.Length,
                }.Init();
                try
                {
                    await RAGService.AddDocAsync(doc);
                }
                catch (Exception)
                {
                    await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "添加文档失败", "");
                    return;
                }
                Docs.Add(doc);
                RaisePropertyChanged(nameof(DocsCount));
                // Counted only after the service has stored the doc; any failure is reported by
                // the outer catch.
                Repository.DocCount = Repository.DocCount + 1;
                // The doc is queued at once, without the Vectorizing limit that StartVectorMethod
                // applies.
                AddTaskQueue(doc);
            }
            catch (Exception)
            {
                await Singleton<PopupTipHelper>.Instance.ShowCancel(LanguageHelper.ShowMainWindowName, "添加文档失败", "");
            }
        }

        public async Task<string> OpenFileData(string path)
        {

            FileInfo fileInfo = new FileInfo(path);
            // Files over 1 MiB (1,048,576 bytes) return empty text, which AddFileData refuses.
            if (fileInfo.Length > 1048576)
            {
                return string.Empty;
            }

            // The extension is compared lower-cased, so ".PDF" is read as a PDF. Any extension not
            // listed here, including .txt, .json and .md, falls through to the plain-text reader.
            switch (fileInfo.Extension.ToLower())
            {
                case ".doc":

                    return await ReadWordDocText(path);

                case ".docx":

                    return await ReadWordDocxText(path);
                case ".xlsx":
                    List<string> excelLines = await ReadExcelTextAsync(fileInfo);
                    return string.Join("\n", excelLines);

                case ".pdf":
                    // PDF text is read synchronously on the calling thread.
                    return ReadPdfText(path);

                default:

                    // Task.Run moves opening and reading the file off the caller's thread.
                    return await Task.Run(async () =>
                    {
                        return await ReadAllTextAsync(path);
                    });
            }

        }

        public async Task<string> ReadAllTextAsync(string path)
        {

            // StreamReader detects the encoding from a byte-order mark and otherwise reads the
            // file as UTF-8.
            using (var stream = new FileStream(
                path,
                FileMode.Open,
                FileAccess.Read,
                FileShare.ReadWrite, // 允许其他进程读取/写入
                4096,
                true))
            using (var reader = new StreamReader(stream))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        public async Task<List<string>> ReadExcelTextAsync(FileInfo filePath)
        {
            List<string> result = new List<string>();


            return result;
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

        /// <summary>
        /// Only VIP users get the file picker, and the chosen file is added to the currently
        /// selected Repository.
        /// </summary>
        public async void AddFileMethod()
        {
            AnalysisReportHelper.Report_RagModelOperation("添加知识库文档");

            if (!AppManager.Current.Account.User.IsVip)
            {
                bool res = DeepSeekDeploy.Event.Events.OpenRagVipAction.Invoke("知识库");
                if (!res)
                    return;

                DeepSeekDeploy.Event.Events.OpenOtherModelDialogAction?.Invoke(true);

                return;
            }


            string path = "";

            if (OpenSelectFile(out path))
            {
                await AddFileData(path);
            }
        }

        /// <summary>
        /// The new selection arrives through the Repository binding; this method only reloads Docs
        /// for it.
        /// </summary>
        public async void SelectRepositoryMethod()
        {
            AnalysisReportHelper.Report_RagModelOperation("选择知识库");
            await DocListMethod();
        }

        /// <summary>
        /// Uses the same six-type, single-file filter as the add-knowledge dialog, so both entry
        /// points accept the same file types.
        /// </summary>
        private bool OpenSelectFile(out string path)
        {
            path = "";
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Title = "选择一个文件";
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

        /// <summary>
        /// Passes each doc to AddTaskQueue, which skips ids already in RagDocs, so a doc is never
        /// queued twice.
        /// </summary>
        private void StartDocStatus(List<Doc> DocList)
        {
            if (DocList == null || DocList.Count <= 0)
                return;



            foreach (var doc in DocList)
            {
                AddTaskQueue(doc);
            }
        }



        public async Task ExecuteRagMethod(Doc doc, Action<string, DocStatus> onSucceed = null)
        {
            await RAGService.DocEmbeddingAsync(doc.Id, onSucceed);
        }


        /// <summary>
        /// The check and the add happen under one lock, so two callers cannot both queue the same
        /// Id. A doc already in RagDocs stays skipped until UpdateDocState removes it after
        /// Vectorized. The embedding runs later on the queue, and each status the service reports
        /// goes back through UpdateDocState.
        /// </summary>
        public void AddTaskQueue(Doc doc)
        {
            lock (RagDocs)
            {
                bool isExist = RagDocs.Any(w => w.Id == doc.Id);
                if (!isExist)
                {
                    RagDocs.Add(doc);

                    Queue.EnqueueTask(async () =>
                    {
                        // 实际任务逻辑
                        await RAGService.DocEmbeddingAsync(doc.Id, (ID, state) =>
                        {
                            UpdateDocState(ID, state);
                        });
                    });
                }
            }
        }

    }
}
