/*
 * Keeps a catalogue of downloadable models and drives three install pipelines: the local model
 * service, the chat client, and individual models. Each pipeline goes download, then extract or
 * deploy, then a state refresh. UpdateDataAsync must run first, because every download looks its
 * source up in the catalogue loaded there, and GetDownloadInfo throws until that has happened.
 * Install state lives in ServiceInfo, ChatClientInfo and each ModelItem. Cancellation goes through
 * per-operation CancellationTokenSource fields or dictionaries keyed by model name. Every status
 * message, including the structured events carrying "A_" keys, leaves through OnMessageNotify.
 */
using AiHub.Helpers;
using AiHub.Models;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Text;



namespace AiHub
{
    /// <summary>
    /// The state properties here are mutated from thread-pool work and from download callbacks as
    /// well as from callers, so UI code observes them across threads.
    /// </summary>
    public class ModelManager : IModelManager
    {
        /// <summary>
        /// Message type for the structured events: these carry an empty message text and put all
        /// detail in Params under keys such as "A_Type", "A_State" and "A_ModelName".
        /// </summary>
        private readonly string r_analysis_string = "analysis";
        /// <summary>
        /// Registered with WPF in the constructor so that bindings can take this lock while reading
        /// Models when it changes on a non-UI thread.
        /// </summary>
        private readonly object r_modelsSyncLock = new object();
        /// <summary>
        /// Async lock serialising catalogue loading, tag refreshes in CheckServiceInfoAsync and the
        /// sweep in CancelAll, so the tag list and Models are not rebuilt while another of these
        /// walks them.
        /// </summary>
        private readonly AsyncLock r_updateSyncLock = new AsyncLock();
        /// <summary>
        /// Last model list reported by the running service. It is filled only while the service is
        /// running and cleared whenever a check finds it is not. GetModelPullState matches
        /// catalogue entries against it.
        /// </summary>
        private readonly List<OllamaTagsModelItem> r_tags = new List<OllamaTagsModelItem>();
        /// <summary>
        /// Catalogue entries from the last successful load. Its being non-empty is what makes
        /// UpdateDataAsync skip further loads.
        /// </summary>
        private readonly List<ModelInfo> r_models = new List<ModelInfo>();
        /// <summary>
        /// Source tables keyed by source type. Each array holds one entry per downloadable item
        /// name, for example the service, the chat client and each model.
        /// </summary>
        private readonly Dictionary<string, DownloadSourceInfo[]> r_downloadSourceDic = new Dictionary<string, DownloadSourceInfo[]>();
        /// <summary>
        /// Model download tasks currently running. DownloadModelAsync adds each task before
        /// starting it and removes it in its finally block; service and chat-client downloads are
        /// not tracked here.
        /// </summary>
        private readonly List<IDownloadTask> r_downloadTasks = new List<IDownloadTask>();
        private readonly OllamaService r_ollamaService = new OllamaService();
        /// <summary>
        /// Selects which array of r_downloadSourceDic GetDownloadInfo searches. A catalogue load
        /// overwrites it with the catalogue's default type.
        /// </summary>
        public string DownloadSourceType { get; set; } = "Default";
        /// <summary>
        /// Staging folder beside the entry assembly. Archives and model files land here, together
        /// with the downloader's temp files, until they are extracted or moved.
        /// </summary>
        public string DownloadDir { get; set; } = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "temp_downloads");
        public string ServiceDir { get => r_ollamaService.OllamaDir; set => r_ollamaService.OllamaDir = value; }
        public string ChatClientDir { get => r_chatboxService.Dir; set => r_chatboxService.Dir = value; }
        public string ModelsDir { get => r_ollamaService.ModelsDir; set => r_ollamaService.ModelsDir = value; }
        /// <summary>
        /// Deployment moves each downloaded model file into this folder under a "sha256-" name.
        /// </summary>
        private string BlobsDir => Path.Combine(ModelsDir, "blobs");
        public ModelServiceInfo ServiceInfo { get; } = new ModelServiceInfo();
        public ModelServiceInfo ChatClientInfo { get; } = new ModelServiceInfo();
        public event EventHandler<MessageNotifyEventArgs> MessageNotify;
        /// <summary>
        /// One item per catalogue entry, created by UpdateDataAsync. Its State is recomputed from
        /// r_tags on each service check while the service runs.
        /// </summary>
        public ObservableCollection<Models.ModelItem> Models { get; } = new ObservableCollection<Models.ModelItem>();

        /// <summary>
        /// Must run before Models is touched from a worker thread, because the synchronisation
        /// registration applies to later collection access.
        /// </summary>
        public ModelManager()
        {
            BindingOperations.EnableCollectionSynchronization(this.Models, r_modelsSyncLock);
            // Service messages are re-raised through this class's own event, so subscribers need
            // only one handler.
            r_ollamaService.MessageNotify += R_ollamaService_MessageNotify;
        }

        private void R_ollamaService_MessageNotify(object sender, MessageNotifyEventArgs e)
        {
            OnMessageNotify(e.MessageType, e.Message);
        }

        /// <summary>
        /// Copies the optional parameters into the event's Params, overwriting any key already
        /// present, then raises MessageNotify. Exceptions thrown by subscribers are swallowed, so a
        /// failing handler cannot abort an install or pull in progress.
        /// </summary>
        private void OnMessageNotify(string messageType, string message, Dictionary<string, object> @params = null)
        {
            try
            {
                MessageNotifyEventArgs args = new MessageNotifyEventArgs(messageType, message);
                if (@params != null)
                {
                    foreach (var item in @params)
                    {
                        args.Params[item.Key] = item.Value;
                    }

                }
                this.MessageNotify?.Invoke(this, args);
            }
            catch { }
        }
        /// <summary>
        /// Returns the entry named name from the array selected by DownloadSourceType. A missing or
        /// empty array reports an error and throws KeyNotFoundException, for example when the
        /// catalogue is not loaded yet. A present array without that name makes First throw
        /// InvalidOperationException instead.
        /// </summary>
        private DownloadSourceInfo GetDownloadInfo(string name)
        {
            if (r_downloadSourceDic.TryGetValue(DownloadSourceType, out var sources) && sources != null && sources.Length > 0)
            {
                return sources.First(p => p.Name == name);
            }
            else
            {
                OnMessageNotify("error", $"Download information for \"{name}\" not found.");
                throw new KeyNotFoundException($"Download information for \"{name}\" not found.");
            }
        }


        /// <summary>
        /// Loads the catalogue once. Later calls find r_models non-empty and return without
        /// fetching, so a reload needs r_models cleared first. Holding the update lock makes
        /// concurrent callers wait for the first load instead of fetching twice.
        /// </summary>
        public async Task UpdateDataAsync()
        {
            using (await r_updateSyncLock.LockAsync())
            {
                if (r_models.Count == 0)
                {
                    r_models.Clear();
                    r_downloadSourceDic.Clear();
                    this.Models.Clear();
                    // The catalogue address comes from an environment variable when it is set, and
                    // from the built-in default otherwise. The helper deserialises the response
                    // into ModelsData. Any failure propagates to the caller and leaves r_models
                    // empty, so the next call tries again.
                    ModelsData data = await ConfigDownloadHelper.DownloadAsync<ModelsData>((Environment.GetEnvironmentVariable("DEEPSEEKDEPLOY_CATALOGUE_URL") ?? "https://config.example/pull/record/getTencentDownloadInfo?bucketName=<BUCKET_NAME>&filePath=models-new.json") + " --DownloadUrl=data.url", 3);
                    r_models.AddRange(data.Models);
                    foreach (var item in data.DownloadSourceDic)
                    {
                        r_downloadSourceDic[item.Key] = item.Value;
                    }
                    // The catalogue's default source type replaces whatever value
                    // DownloadSourceType held before the load.
                    DownloadSourceType = data.DefaultDownloadSourceType;
                    // Initial states come from the current r_tags. If a service check already ran
                    // while the service was running, installed models start as Deployed; otherwise
                    // they start as None until the next check.
                    foreach (var model in r_models)
                    {
                        this.Models.Add(new Models.ModelItem()
                        {
                            Info = model,
                            ProgressValue = 0,
                            State = GetModelPullState(model)
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Scans the service's tag list for an entry whose model name equals the catalogue name. On
        /// a match it also copies the reported family into the catalogue entry, as a side effect.
        /// It only ever yields Deployed or None, never an in-progress state.
        /// </summary>
        private ModelPullState GetModelPullState(ModelInfo modelInfo)
        {
            foreach (var item in r_tags)
            {
                if (item.GetModelName() == modelInfo.Name)
                {
                    modelInfo.ModelFamily = item.details.family;
                    return ModelPullState.Deployed;
                }
            }
            return ModelPullState.None;
        }

        /// <summary>
        /// Derives the service state: Runing if the process runs, otherwise Deployed if its files
        /// exist, otherwise None. An exception during the probe gives None. While an install is in
        /// flight (Preparing through Cancelling) the early return leaves that state alone and also
        /// skips the tag refresh.
        /// </summary>
        public async Task CheckServiceInfoAsync()
        {
            // Check whether the installation status is outdated and update
            try
            {
                if (ServiceInfo.State == ZipInstallState.Preparing
                    || ServiceInfo.State == ZipInstallState.Downloading
                    || ServiceInfo.State == ZipInstallState.Extracting
                    || ServiceInfo.State == ZipInstallState.Deploying
                    || ServiceInfo.State == ZipInstallState.Cancelling)
                {
                    // There is installation and deployment behavior and installation status is not updated
                    return;
                }

                // Running is checked before existence, so a running service always reports Runing
                // rather than Deployed.
                if (r_ollamaService.IsRunning)
                {
                    ServiceInfo.State = ZipInstallState.Runing;
                }
                else
                {
                    ServiceInfo.State = r_ollamaService.IsExists ? ZipInstallState.Deployed : ZipInstallState.None;
                }
            }
            catch
            {
                ServiceInfo.State = ZipInstallState.None;
            }
            // If the service is running normally, the model list is updated locally.
            if (ServiceInfo.State == ZipInstallState.Runing)
            {
                try
                {
                    // Tags are fetched before taking the lock so the network call does not block
                    // other holders. A failed fetch is swallowed, and the previous tags and model
                    // states stay as they were.
                    var tags = await r_ollamaService.GetTagsAsync();
                    using (await r_updateSyncLock.LockAsync())
                    {
                        r_tags.Clear();
                        r_tags.AddRange(tags);
                        // Every catalogue item is re-evaluated, so a model removed from the
                        // service drops back to None on the next check.
                        foreach (var item in this.Models)
                        {
                            item.State = GetModelPullState(item.Info);
                        }
                    }
                }
                catch { }
            }
            else
            {
                using (await r_updateSyncLock.LockAsync())
                {
                    // With no running service nothing can be matched, so the tag list is emptied.
                    // Model states are not recomputed on this path.
                    r_tags.Clear();
                }
            }
        }

        /// <summary>
        /// Token source of the service install in flight, kept so that CancelServiceInstallation
        /// can reach it. It is null when no install runs and disposeCts was true.
        /// </summary>
        private CancellationTokenSource _serviceInstallCts;
        private ProgressCallback _serviceProgressCallback;
        /// <summary>
        /// Runs download, then extraction, then archive deletion, then a state check, testing for
        /// cancellation between stages. The guard allows reinstalling over an existing or running
        /// service, since extraction stops the service first. Cancellation ends in state None; a
        /// TaskCanceledException is absorbed; any other failure sets Error and is rethrown.
        /// </summary>
        private async Task InstallServiceAsync(CancellationTokenSource cts, bool disposeCts, bool resetProgress, ProgressCallback progressCallback)
        {
            if (ServiceInfo.State != ZipInstallState.None
                && ServiceInfo.State != ZipInstallState.Error
                && ServiceInfo.State != ZipInstallState.Deployed
                && (ServiceInfo.State != ZipInstallState.Runing))
            {
                throw new InvalidOperationException("Invalid operation: Service is deploying");
            }

            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                { "A_Type", "InstallService" },
                { "A_State", "Preparing" },
                { "A_UrlSource", DownloadSourceType },
            });


            _serviceInstallCts = cts ?? new CancellationTokenSource();
            _serviceProgressCallback = progressCallback;

            try
            {
                string name = "ollama";
                ServiceInfo.State = ZipInstallState.Preparing;
                if (resetProgress) { progressCallback?.Reset(); }
                // The download and extraction steps each get weight 1, so with a callback each
                // finished stage accounts for half of the overall progress.
                progressCallback?.SetStep(name + "_d", 1);
                progressCallback?.SetStep(name + "_e", 1);
                progressCallback?.SetStateMessage("Preparing");
                progressCallback?.SetState(ProgressState.Downloading);


                // Looked up before any file work, so a missing source fails the install while the
                // state is still Preparing; the catch then turns that into Error.
                var downloadSource = GetDownloadInfo(name);

                ZipInstallContext ctx = new ZipInstallContext()
                {
                    Name = name,
                    DownloadSource = downloadSource,
                    DownloadFileName = "ollama.zip",
                    ProgressCallback = progressCallback,
                    CancellationToken = _serviceInstallCts.Token
                };

                await DownloadOllamaAsync(ctx);
                // A cancelled download returns normally rather than throwing, so the state has to
                // be reset here instead of in the catch.
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ServiceInfo.State = ZipInstallState.None;
                    return;
                }
                await ExtractOllamaAsync(ctx);
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ServiceInfo.State = ZipInstallState.None;
                    return;
                }

                // The archive is removed only after a complete extraction. A cancelled run keeps
                // it, either as the downloader's partial file or as a finished archive that the
                // next install reuses.
                await TryDeleteOllamaTempDownloadFile(ctx);

                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ServiceInfo.State = ZipInstallState.None;
                    return;
                }

                // Check whether the file exists to determine whether the service installation was successful.
                await CheckServiceInfoAsync();
                // ExtractOllamaAsync has already moved the state to Deployed, so the check above
                // is not skipped and recomputes the state from the process and the disk.
                if (ServiceInfo.IsExists)
                {
                    OnMessageNotify("info", $"{ctx.Name} deployment completed");
                    // With a null callback the comparison is null and therefore false, so
                    // Completed is only set when a callback exists and reports 100 or more.
                    if (progressCallback?.ProgressValue >= 100)
                    {
                        progressCallback?.SetState(ProgressState.Completed);
                    }
                }

            }
            catch (Exception ex)
            {
                OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallService" },
                    { "A_State", "Error" },
                    { "A_Message", ex.Message },
                });
                // Cancelled HTTP calls and cancelled tasks surface as TaskCanceledException; these
                // reset the state quietly instead of marking an error.
                if (ex is TaskCanceledException)
                {
                    ServiceInfo.State = ZipInstallState.None;
                }
                else
                {
                    OnMessageNotify("error", $"ollama {ex}");
                    ServiceInfo.State = ZipInstallState.Error;
                    throw ex;
                }
            }
            finally
            {
                // Runs on every exit path, so a cancelled install always ends with the progress
                // state reset, whichever stage saw the cancellation.
                if (_serviceInstallCts.IsCancellationRequested)
                {
                    progressCallback?.SetState(ProgressState.None);
                }
                // When the source is disposed the field is also nulled, which turns later cancel
                // requests into no-ops.
                if (disposeCts)
                {
                    _serviceInstallCts.Dispose();
                    _serviceInstallCts = null;
                }
            }
        }
        /// <summary>
        /// Always supplies a fresh token source that the install disposes afterwards, and resets
        /// the callback's progress.
        /// </summary>
        public async Task InstallServiceAsync(ProgressCallback progressCallback = null)
        {
            await InstallServiceAsync(new CancellationTokenSource(), true, true, progressCallback);
        }

        /// <summary>
        /// Does nothing when no service install is in flight. The state is set to Cancelling before
        /// the token fires, so CheckServiceInfoAsync sees a busy state and does not overwrite it
        /// while the pipeline unwinds. Any exception, such as from a source already disposed, is
        /// swallowed.
        /// </summary>
        public void CancelServiceInstallation()
        {
            try
            {
                if (_serviceInstallCts == null) { return; }
                _serviceProgressCallback?.SetState(ProgressState.Cancelling);
                OnMessageNotify("info", $"service cancel install");
                ServiceInfo.State = ZipInstallState.Cancelling;
                _serviceInstallCts.Cancel();
            }
            catch { }
        }

        /// <summary>
        /// Picks one of three paths: resume from the downloader's temp file, skip when the finished
        /// archive is already present, or start a new download. On the resume and new paths it
        /// hooks progress reporting and waits for the task. The task is disposed on every exit,
        /// including the skip path, where it is still null.
        /// </summary>
        private async Task DownloadOllamaAsync(ZipInstallContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallService" },
                    { "A_State", "Downloading" },
                    { "A_FileType", ctx.Name },
                    { "A_Url", ctx.DownloadSource.GetOllamaUrl() },
                    { "A_UrlSource", DownloadSourceType },
                });
            IDownloadTask downloadTask = null;
            try
            {
                ServiceInfo.State = ZipInstallState.Downloading;
                ServiceInfo.ProgressValue = 0;
                ctx.ProgressCallback?.SetStateMessage("ServiceDownloading");
                string downloadFilePath = Path.Combine(DownloadDir, ctx.DownloadFileName);

                DownloadTempFile tempDownFile = await AiHubFactory.DefaultFileDownloader.GetDownloadTempFileAsync(downloadFilePath);

                if (tempDownFile != null)
                {
                    OnMessageNotify("info", $"{ctx.Name} Resume Download.");
                    downloadTask = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(downloadFilePath);
                }
                else
                {
                    string fullPath = Path.Combine(DownloadDir, ctx.DownloadFileName);
                    string tempPath = Path.Combine(DownloadDir, ctx.DownloadFileName + AiHubFactory.DefaultFileDownloader.DownloadTempFileExt);
                    OnMessageNotify("info", $"{ctx.Name} New Download.");
                    // A finished file without a temp file counts as a completed earlier download.
                    // For example, with ollama.zip present and no matching temp file, the whole
                    // download step is credited at once and no request is made.
                    if (File.Exists(fullPath) && !File.Exists(tempPath))
                    {
                        OnMessageNotify("info", $"{ctx.Name} downloaded.");
                        ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_d", 100);
                        ServiceInfo.ProgressValue = 100;
                        return;
                    }
                    else
                    {

                        downloadTask = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(new FileDownloadParams()
                        {
                            DownloadUrl = ctx.DownloadSource.GetOllamaUrl(),
                            Dir = DownloadDir,
                            FileName = ctx.DownloadFileName,
                        }, ctx.CancellationToken);
                    }

                }



                // The progress handler reads the context back from Tag to reach the token, the
                // callback and the step name.
                downloadTask.Tag = ctx;
                downloadTask.DownloadInfoNotify += Ollama_DownloadTask_DownloadInfoNotify;

                if (!ctx.CancellationToken.IsCancellationRequested)
                {
                    await downloadTask.StartAsync();
                    // StartAsync ends without throwing when the transfer fails, so the task state
                    // has to be inspected to turn the failure into an exception.
                    if (downloadTask.State == DownloadTaskState.Error)
                    {
                        throw new Exception("download error");
                    }
                    if (!ctx.CancellationToken.IsCancellationRequested)
                    {
                        OnMessageNotify("info", $"{ctx.Name} downloaded.");
                        OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                            { "A_Type", "InstallService" },
                            { "A_State", "Downloaded" },
                            { "A_FileType", ctx.Name },
                            { "A_Url", ctx.DownloadSource.GetOllamaUrl() },
                            { "A_UrlSource", DownloadSourceType },
                        });
                    }
                }
            }
            finally
            {
                downloadTask?.Dispose();
            }

        }

        /// <summary>
        /// Runs on the thread pool. It stops the service because its files may be in use, deletes
        /// the old service folder while ignoring failures, then extracts entry by entry. Each
        /// entry's path is validated by GetEntryExtractPath. Cancellation breaks the loop, and the
        /// calling pipeline then resets the state to None.
        /// </summary>
        private async Task ExtractOllamaAsync(ZipInstallContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallService" },
                    { "A_State", "Extracting" },
                    { "A_FileType", ctx.Name },
                    { "A_Url", ctx.DownloadSource.GetOllamaUrl() },
                    { "A_UrlSource", DownloadSourceType },
                });
            await Task.Run(async () =>
            {
                ServiceInfo.State = ZipInstallState.Extracting;
                ServiceInfo.ProgressValue = 0;
                ctx.ProgressCallback?.SetStateMessage("ServiceExtracting");

                await StopServiceAsync();

                try
                {
                    if (Directory.Exists(ServiceDir))
                    {
                        Directory.Delete(ServiceDir, true);
                    }
                }
                catch { }

                string zipPath = Path.Combine(DownloadDir, ctx.DownloadFileName);
                string outputDir = ServiceDir;

                ZipArchive zipFile = ZipFile.OpenRead(zipPath);

                try
                {
                    // Progress is the percentage of entries processed, not of bytes written. For
                    // example, with 4 entries it reaches 25, 50, 75 and 100, and each step adds 25
                    // to the "_e" step. An archive with no entries never enters the loop, so there
                    // is no division by zero.
                    int totalCount = zipFile.Entries.Count;
                    int curCount = 0;
                    foreach (ZipArchiveEntry entry in zipFile.Entries)
                    {
                        if (ctx.CancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        string fullPath = GetEntryExtractPath(outputDir, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        // Folder entries have an empty Name; for them only the directory created
                        // above is needed.
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            entry.ExtractToFile(fullPath, true);
                        }
                        curCount++;
                        var progress = (double)curCount / totalCount * 100;
                        // The callback accumulates values, so only the difference from the
                        // previous percentage is added.
                        ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_e", progress - ServiceInfo.ProgressValue);
                        ServiceInfo.ProgressValue = progress;

                        OnMessageNotify("progress", $"{ctx.Name} extracting - Progress: {ServiceInfo.ProgressValue: 0.0}%");
                    }

                    // This is set even when the loop ended early through cancellation; the
                    // caller's cancellation check then overrides it.
                    ServiceInfo.State = ZipInstallState.Deployed;
                    OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallService" },
                    { "A_State", "Extracted" },
                    { "A_FileType", ctx.Name },
                    { "A_Url", ctx.DownloadSource.GetOllamaUrl() },
                    { "A_UrlSource", DownloadSourceType },
                });
                }
                finally
                {
                    zipFile?.Dispose();
                }
            });
        }

        /// <summary>
        /// Resolves an entry name against the output folder and rejects any result that falls
        /// outside it. The separator appended to the base stops a sibling folder matching by
        /// prefix: with base "C:\svc\", the entry "..\svc2\a.dll" resolves to "C:\svc2\a.dll",
        /// which fails the test. The InvalidDataException propagates and ends the install as Error.
        /// </summary>
        private static string GetEntryExtractPath(string outputDir, string entryName)
        {
            // An empty output folder falls back to the current directory.
            string baseDir = Path.GetFullPath(string.IsNullOrEmpty(outputDir) ? "." : outputDir);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                baseDir += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(Path.Combine(baseDir, entryName));
            // The comparison ignores case, matching the case-insensitive paths on Windows.
            if (!fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidDataException($"Zip entry \"{entryName}\" is outside the target directory.");
            }
            return fullPath;
        }

        /// <summary>
        /// Removes the downloaded archive on the thread pool. A failure only leaves the file
        /// behind, which a later install then reuses.
        /// </summary>
        private async Task TryDeleteOllamaTempDownloadFile(ZipInstallContext ctx)
        {
            await Task.Run(() =>
            {
                try
                {
                    string zipPath = Path.Combine(DownloadDir, ctx.DownloadFileName);
                    File.Delete(zipPath);
                }
                catch { }
            });
        }

        /// <summary>
        /// Receives download progress reports. On cancellation it stops the task and reports
        /// nothing. While downloading, progress is the sum of bytes fetched by every part over the
        /// total length. For example, parts starting at 0 and 50 of a 100-byte file with positions
        /// 30 and 70 give 30+20=50%; if 40% was shown before, the callback gets +10.
        /// </summary>
        private void Ollama_DownloadTask_DownloadInfoNotify(object sender, DownloadInfoNotifyEventArgs e)
        {
            IDownloadTask downloadTask = sender as IDownloadTask;
            ZipInstallContext ctx = (ZipInstallContext)downloadTask.Tag;
            if (ctx.CancellationToken.IsCancellationRequested)
            {
                downloadTask.Stop();
                return;
            }
            StringBuilder st = new StringBuilder();
            st.Append($"{ctx.Name} downloading - State：{e.DownloadInfo.State} | Speed：{e.DownloadInfo.DownloadSpeed / 1024d / 1024d: 0.0}MB/S");
            ServiceInfo.DownloadInfo = e.DownloadInfo;


            if (e.DownloadInfo.State == DownloadTaskState.Downloading)
            {
                long fileLength = e.DownloadInfo.FileInfo.Length;
                // A length of zero means the size is not known yet, and no percentage is reported
                // for that update.
                if (fileLength > 0)//总长度
                {
                    long pos = e.DownloadInfo.PartialFileInfos.Sum(p => p.Position - p.From);
                    double val = 100.0 * pos / fileLength;
                    // Clamping keeps the value within 0 to 100 even if a part reports a position
                    // before its start or beyond the file length.
                    val = Math.Max(0, Math.Min(val, 100));
                    ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_d", val - ServiceInfo.ProgressValue);
                    ServiceInfo.ProgressValue = val;
                    st.Append($" | Progress：{val:0.0}%");
                }
            }
            else if (e.DownloadInfo.State == DownloadTaskState.Completed)
            {
                // Completion tops the step up to exactly 100, whatever the last partial report
                // was.
                ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_d", 100 - ServiceInfo.ProgressValue);
                ServiceInfo.ProgressValue = 100;
                st.Append($" | Progress：100%");
            }
            OnMessageNotify("progress", st.ToString());
        }



        /// <summary>
        /// Starts the service only when it is not already running. Model deployment relies on this
        /// before it calls the service. StartServiceAsync below starts it unconditionally.
        /// </summary>
        public async Task EnsureStartServiceAsync()
        {
            await Task.Run(() =>
            {
                if (!r_ollamaService.IsRunning)
                {
                    r_ollamaService.StartService();
                }

            });
        }
        public async Task StartServiceAsync()
        {
            await Task.Run(() =>
            {
                r_ollamaService.StartService();
            });
        }

        /// <summary>
        /// Extraction and a version-driven reinstall call this before deleting the service folder.
        /// </summary>
        public async Task StopServiceAsync()
        {
            await Task.Run(() =>
            {
                r_ollamaService.StopService();
            });
        }


        /// <summary>
        /// Also backs the ChatClientDir property declared near the top of the class.
        /// </summary>
        private readonly ChatboxService r_chatboxService = new ChatboxService();


        public void OpenChatClient()
        {

            r_chatboxService.Start();
        }


        public void CloseChatClient()
        {
            r_chatboxService.Stop();
        }


        /// <summary>
        /// Applies the same rules as CheckServiceInfoAsync to the chat client: a busy state is
        /// kept, otherwise running beats existing beats none. It completes synchronously and has no
        /// tag list to refresh.
        /// </summary>
        public Task CheckChatClientInfoAsync()
        {
            // Check whether the installation status is outdated and update
            try
            {
                if (ChatClientInfo.State == ZipInstallState.Preparing
                    || ChatClientInfo.State == ZipInstallState.Downloading
                    || ChatClientInfo.State == ZipInstallState.Extracting
                    || ChatClientInfo.State == ZipInstallState.Deploying
                    || ChatClientInfo.State == ZipInstallState.Cancelling)
                {
                    // There is installation and deployment behavior and installation status is not updated
                    return Task.CompletedTask;
                }

                if (r_chatboxService.IsRunning)
                {
                    ChatClientInfo.State = ZipInstallState.Runing;
                }
                else
                {
                    ChatClientInfo.State = r_chatboxService.IsExists ? ZipInstallState.Deployed : ZipInstallState.None;
                }
            }
            catch
            {
                ChatClientInfo.State = ZipInstallState.None;
            }
            return Task.CompletedTask;
        }

        private CancellationTokenSource _chatboxInstallCts;
        private ProgressCallback _chatboxProgressCallback;
        /// <summary>
        /// Mirrors the service install for the chat client, with the same stages, cancellation
        /// checks and error handling. Progress steps are keyed by "chatclient", while the catalogue
        /// entry is looked up under a different name.
        /// </summary>
        private async Task InstallChatClientAsync(CancellationTokenSource cts, bool disposeCts, bool resetProgress, ProgressCallback progressCallback = null)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallChatClient" },
                    { "A_State", "Preparing" },
                    { "A_UrlSource", DownloadSourceType }, });
            // Stored in fields so that CancelChatClientInstallation can fire the token and update
            // the callback while this method awaits.
            _chatboxInstallCts = cts ?? new CancellationTokenSource();
            _chatboxProgressCallback = progressCallback;
            try
            {
                string name = "chatclient";
                ChatClientInfo.State = ZipInstallState.Preparing;
                if (resetProgress) { progressCallback?.Reset(); }
                progressCallback?.SetStep(name + "_d", 1);
                progressCallback?.SetStep(name + "_e", 1);
                progressCallback?.SetStateMessage("Preparing");
                progressCallback?.SetState(ProgressState.Downloading);

                var downloadSource = GetDownloadInfo("deepseek-chatclient");
                ZipInstallContext ctx = new ZipInstallContext()
                {
                    Name = name,
                    DownloadSource = downloadSource,
                    DownloadFileName = "deepseek-chatclient.zip",
                    ProgressCallback = progressCallback,
                    CancellationToken = _chatboxInstallCts.Token,
                };

                await DownloadChatClientAsync(ctx);
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ChatClientInfo.State = ZipInstallState.None;
                    return;
                }
                // The chat client's own state is reset here, so the service state is unaffected by
                // a cancelled chat-client install.
                await ExtractChatClientAsync(ctx);
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ChatClientInfo.State = ZipInstallState.None;
                    return;
                }

                await TryDeleteChatClientTempDownloadFile(ctx);

                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ChatClientInfo.State = ZipInstallState.None;
                    return;
                }

                await CheckChatClientInfoAsync();

                if (ChatClientInfo.IsExists)
                {
                    OnMessageNotify("info", $"{ctx.Name} deployment completed");
                    if (progressCallback?.ProgressValue >= 100)
                    {
                        progressCallback?.SetState(ProgressState.Completed);
                    }
                }
            }
            catch (Exception ex)
            {
                OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallChatClient" },
                    { "A_State", "Error" },
                    { "A_Message", ex.Message }, });
                if (ex is TaskCanceledException)
                {
                    ChatClientInfo.State = ZipInstallState.None;
                }
                else
                {
                    OnMessageNotify("error", $"chatclient {ex}");
                    ChatClientInfo.State = ZipInstallState.Error;
                    throw ex;
                }
            }
            finally
            {

                if (_chatboxInstallCts.IsCancellationRequested)
                {
                    progressCallback?.SetState(ProgressState.None);
                }
                // Disposing and nulling together make a later cancel call a no-op instead of
                // acting on a disposed source.
                if (disposeCts)
                {
                    _chatboxInstallCts.Dispose();
                    _chatboxInstallCts = null;
                }
            }
        }
        public async Task InstallChatClientAsync(ProgressCallback progressCallback = null)
        {
            await InstallChatClientAsync(new CancellationTokenSource(), true, true, progressCallback);
        }
        /// <summary>
        /// Same flow as the service cancel. Cancelling is set first so that
        /// CheckChatClientInfoAsync keeps it while the install unwinds.
        /// </summary>
        public void CancelChatClientInstallation()
        {
            try
            {
                if (_chatboxInstallCts == null) { return; }
                _chatboxProgressCallback?.SetState(ProgressState.Cancelling);
                OnMessageNotify("info", $"service cancel install");
                ChatClientInfo.State = ZipInstallState.Cancelling;
                _chatboxInstallCts.Cancel();
            }
            catch { }
        }

        /// <summary>
        /// Chooses resume, skip or new download exactly as the service download does, but updates
        /// ChatClientInfo and uses the chat-client source address. Progress goes to the
        /// "chatclient_d" step through the handler hooked below.
        /// </summary>
        private async Task DownloadChatClientAsync(ZipInstallContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallChatClient" },
                    { "A_State", "Downloading" },
                    { "A_FileType", "Deepseek_ChatClient" },
                    { "A_Url", ctx.DownloadSource.GetDeepseekChatClientUrl() },
                    { "A_UrlSource", DownloadSourceType }, });
            IDownloadTask downloadTask = null;
            try
            {
                ChatClientInfo.State = ZipInstallState.Downloading;
                ctx.ProgressCallback?.SetStateMessage("ChatClientDownloading");

                ChatClientInfo.ProgressValue = 0;
                string downloadFilePath = Path.Combine(DownloadDir, ctx.DownloadFileName);

                DownloadTempFile tempDownFile = await AiHubFactory.DefaultFileDownloader.GetDownloadTempFileAsync(downloadFilePath);

                if (tempDownFile != null)
                {
                    OnMessageNotify("info", $"{ctx.Name} Resume Download.");
                    downloadTask = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(downloadFilePath);
                }
                else
                {
                    string fullPath = Path.Combine(DownloadDir, ctx.DownloadFileName);
                    string tempPath = Path.Combine(DownloadDir, ctx.DownloadFileName + AiHubFactory.DefaultFileDownloader.DownloadTempFileExt);
                    OnMessageNotify("info", $"{ctx.Name} New Download.");
                    // As with the service archive, a finished file with no temp file beside it is
                    // taken as already downloaded.
                    if (File.Exists(fullPath) && !File.Exists(tempPath))
                    {
                        OnMessageNotify("info", $"{ctx.Name} downloaded.");
                        ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_d", 100);
                        ChatClientInfo.ProgressValue = 100;
                        return;
                    }
                    else
                    {
                        downloadTask = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(new FileDownloadParams()
                        {
                            DownloadUrl = ctx.DownloadSource.GetDeepseekChatClientUrl(),
                            Dir = DownloadDir,
                            FileName = ctx.DownloadFileName,
                        }, ctx.CancellationToken);
                    }
                }
                downloadTask.Tag = ctx;
                downloadTask.DownloadInfoNotify += ChatClient_DownloadTask_DownloadInfoNotify;

                if (!ctx.CancellationToken.IsCancellationRequested)
                {
                    await downloadTask.StartAsync();
                    if (downloadTask.State == DownloadTaskState.Error)
                    {
                        throw new Exception("download error");
                    }
                    if (!ctx.CancellationToken.IsCancellationRequested)
                    {
                        OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                            { "A_Type", "InstallChatClient" },
                            { "A_State", "Downloaded" },
                            { "A_FileType", "Deepseek_ChatClient" },
                            { "A_Url", ctx.DownloadSource.GetDeepseekChatClientUrl() },
                            { "A_UrlSource", DownloadSourceType }, });
                        OnMessageNotify("info", $"{ctx.Name} downloaded.");
                    }
                }
            }
            finally
            {
                downloadTask?.Dispose();
            }

        }

        /// <summary>
        /// Closes the running chat client before replacing its folder, then extracts with the same
        /// path validation and per-entry progress as the service extraction. The archive is closed
        /// by the using block even if an entry fails.
        /// </summary>
        private async Task ExtractChatClientAsync(ZipInstallContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallChatClient" },
                    { "A_State", "Extracting" },
                    { "A_FileType", "Deepseek_ChatClient" },
                    { "A_Url", ctx.DownloadSource.GetDeepseekChatClientUrl() },
                    { "A_UrlSource", DownloadSourceType } });
            await Task.Run(() =>
            {
                ChatClientInfo.State = ZipInstallState.Extracting;
                ChatClientInfo.ProgressValue = 0;
                ctx.ProgressCallback?.SetStateMessage("ChatClientExtracting");
                CloseChatClient();
                try
                {
                    if (Directory.Exists(ChatClientDir))
                    {
                        Directory.Delete(ChatClientDir, true);
                    }
                }
                catch { }
                string zipPath = Path.Combine(DownloadDir, ctx.DownloadFileName);
                string outputDir = ChatClientDir;
                using (ZipArchive zipFile = ZipFile.OpenRead(zipPath))
                {
                    int totalCount = zipFile.Entries.Count;
                    int curCount = 0;
                    foreach (ZipArchiveEntry entry in zipFile.Entries)
                    {
                        if (ctx.CancellationToken.IsCancellationRequested)
                        {
                            break;
                        }
                        string fullPath = GetEntryExtractPath(outputDir, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                        if (!string.IsNullOrEmpty(entry.Name))
                        {
                            entry.ExtractToFile(fullPath, true);
                        }
                        curCount++;
                        var progress = (double)curCount / totalCount * 100;
                        ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_e", progress - ChatClientInfo.ProgressValue);
                        ChatClientInfo.ProgressValue = progress;
                        OnMessageNotify("progress", $"{ctx.Name} extracting - Progress: {ChatClientInfo.ProgressValue: 0.0}%");
                    }

                    ChatClientInfo.State = ZipInstallState.Deployed;
                    OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "InstallChatClient" },
                    { "A_State", "Extracted" },
                    { "A_FileType", "Deepseek_ChatClient" },
                    { "A_Url", ctx.DownloadSource.GetDeepseekChatClientUrl() },
                    { "A_UrlSource", DownloadSourceType }, });
                }

            });
        }

        /// <summary>
        /// Deletes the chat-client archive after extraction, ignoring failures.
        /// </summary>
        private async Task TryDeleteChatClientTempDownloadFile(ZipInstallContext ctx)
        {
            await Task.Run(() =>
            {
                try
                {
                    string zipPath = Path.Combine(DownloadDir, ctx.DownloadFileName);
                    File.Delete(zipPath);
                }
                catch { }
            });
        }

        /// <summary>
        /// Same progress arithmetic as the service handler, applied to ChatClientInfo and the
        /// "chatclient_d" step.
        /// </summary>
        private void ChatClient_DownloadTask_DownloadInfoNotify(object sender, DownloadInfoNotifyEventArgs e)
        {
            IDownloadTask downloadTask = sender as IDownloadTask;
            ZipInstallContext ctx = (ZipInstallContext)downloadTask.Tag;
            if (ctx.CancellationToken.IsCancellationRequested)
            {
                downloadTask.Stop();
                return;
            }
            StringBuilder st = new StringBuilder();
            st.Append($"{ctx.Name} downloading - State：{e.DownloadInfo.State} | Speed：{e.DownloadInfo.DownloadSpeed / 1024d / 1024d: 0.0}MB/S");
            ChatClientInfo.DownloadInfo = e.DownloadInfo;


            if (e.DownloadInfo.State == DownloadTaskState.Downloading)
            {
                long fileLength = e.DownloadInfo.FileInfo.Length;
                if (fileLength > 0)//总长度
                {
                    long pos = e.DownloadInfo.PartialFileInfos.Sum(p => p.Position - p.From);
                    double val = 100.0 * pos / fileLength;
                    val = Math.Max(0, Math.Min(val, 100));
                    ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_d", val - ChatClientInfo.ProgressValue);
                    ChatClientInfo.ProgressValue = val;
                    st.Append($" | Progress：{val:0.0}%");
                }
            }
            else if (e.DownloadInfo.State == DownloadTaskState.Completed)
            {
                ctx.ProgressCallback?.AddCurrentValue(ctx.Name + "_d", 100 - ChatClientInfo.ProgressValue);
                ChatClientInfo.ProgressValue = 100;
                st.Append($" | Progress：100%");
            }
            OnMessageNotify("progress", st.ToString());
        }

        /// <summary>
        /// Token sources of running pulls and one-click deploys, keyed by model name. Because both
        /// operations share it, CancelPull and CancelOneClick can stop either one.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> r_pullCtsDic = new Dictionary<string, CancellationTokenSource>();
        /// <summary>
        /// Callbacks keyed like the token sources, so that cancelling can switch the caller's
        /// progress display to Cancelling.
        /// </summary>
        private readonly Dictionary<string, ProgressCallback> r_pullCallbackDic = new Dictionary<string, ProgressCallback>();
        /// <summary>
        /// Context of the one-click deploy in progress, null otherwise. There is one slot, so
        /// CancelOneClick reads whichever deploy set it last.
        /// </summary>
        private ModelPullContext _oneClickDeployContext = null;


        /// <summary>
        /// Pulls a model into an already installed service: config download, model download, then
        /// deployment. The name must be in Models, or First throws. A model that is busy is
        /// refused. Only the model download reports progress, into a single step weighted 1 under
        /// the model name.
        /// </summary>
        public async Task PullAsync(string name, ProgressCallback progressCallback = null)
        {
            var model = Models.First(p => p.Info.Name == name);
            if (model.State != ModelPullState.None
               && model.State != ModelPullState.Error
               && model.State != ModelPullState.Deployed)
            {
                throw new InvalidOperationException("Invalid operation: The current model is deploying.");
            }
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                { "A_Type", "Pull" },
                { "A_State", "Preparing" },
                { "A_ModelName", name },
                { "A_UrlSource", DownloadSourceType },
            });
            CancellationTokenSource cts = new CancellationTokenSource();
            // Registered before any await, so a cancel that arrives during the first request
            // already finds the token.
            r_pullCtsDic[name] = cts;
            r_pullCallbackDic[name] = progressCallback;
            try
            {
                // 下载模型配置文件
                var downloadSource = GetDownloadInfo(name);
                ModelPullContext ctx = new ModelPullContext()
                {
                    ModelName = name,
                    DownloadSource = downloadSource,
                    Model = model,
                    ProgressCallback = progressCallback,
                    CancellationToken = cts.Token,
                };
                model.ProgressValue = 0;
                // The callback is always reset here, so progress from an earlier operation on the
                // same callback does not carry over.
                progressCallback?.Reset();
                progressCallback?.SetStep(name, 1);
                progressCallback?.SetStateMessage("Preparing");
                progressCallback?.SetState(ProgressState.Downloading);
                await DownloadModelfileAsync(ctx);
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ctx.Model.State = ModelPullState.None;
                    return;
                }
                // 下载模型
                await DownloadModelAsync(ctx);
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ctx.Model.State = ModelPullState.None;
                    return;
                }
                // 模型部署
                await ModelDeploymentAsync(ctx);
                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ctx.Model.State = ModelPullState.None;
                    return;
                }
                if (progressCallback?.ProgressValue >= 100)
                {
                    progressCallback?.SetState(ProgressState.Completed);
                }
            }
            catch (Exception ex)
            {
                OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "Pull" },
                    { "A_State", "Error" },
                    { "A_ModelName", name },
                    { "A_Message", ex.Message },
                });
                if (ex is TaskCanceledException)
                {
                    model.State = ModelPullState.None;
                }
                else
                {
                    OnMessageNotify("error", $"{name} {ex}");
                    model.State = ModelPullState.Error;
                    throw ex;
                }
            }
            finally
            {
                // The entries are removed on every exit path, so a later pull of the same name
                // starts clean.
                r_pullCtsDic.Remove(name);
                r_pullCallbackDic.Remove(name);
                // A cancelled pull ends as None even if a stage had already set another state.
                if (cts.IsCancellationRequested)
                {
                    model.State = ModelPullState.None;
                    progressCallback?.SetState(ProgressState.None);
                }
                cts.Dispose();
            }

        }

        /// <summary>
        /// Marks the callback and the model as Cancelling and fires the token. The entry is removed
        /// right away, so a second cancel for the same name does nothing; the running pull still
        /// disposes the source in its finally block. A name with no running operation changes
        /// nothing.
        /// </summary>
        public void CancelPull(string name)
        {
            try
            {
                if (r_pullCallbackDic.TryGetValue(name, out var progressCallback))
                {
                    progressCallback?.SetState(ProgressState.Cancelling);
                }
                if (r_pullCtsDic.TryGetValue(name, out var cts))
                {
                    var model = Models.FirstOrDefault(p => p.Info.Name == name);
                    if (model != null)
                    {
                        model.State = ModelPullState.Cancelling;
                    }
                    OnMessageNotify("info", $"{name} cancel pull");
                    cts.Cancel();
                    r_pullCtsDic.Remove(name);
                }
            }
            catch { }
        }


        /// <summary>
        /// Fetches the model's config text over HTTP, honouring the token. A non-success status
        /// throws, and cancellation throws TaskCanceledException, which PullAsync treats as a quiet
        /// cancel. The text is stored on the context and later read as JSON by deployment.
        /// </summary>
        private async Task DownloadModelfileAsync(ModelPullContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "Pull" },
                    { "A_State", "Downloading" },
                    { "A_FileType", "Modelfile" },
                    { "A_ModelName", ctx.ModelName },
                    { "A_Url", ctx.DownloadSource.GetModelfileUrl() },
                    { "A_UrlSource", DownloadSourceType },
                });
            ctx.Model.State = ModelPullState.Preparing;
            ctx.ProgressCallback?.SetStateMessage("ModelConfigDownloading");
            OnMessageNotify("info", $"{ctx.ModelName} is ready to download.");

            using (var resMsg = await AiHubFactory.HttpClient.GetAsync(ctx.DownloadSource.GetModelfileUrl(), ctx.CancellationToken))
            {
                resMsg.EnsureSuccessStatusCode();
                ctx.Modelfile = await resMsg.Content.ReadAsStringAsync();
                OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "Pull" },
                    { "A_State", "Downloaded" },
                    { "A_FileType", "Modelfile" },
                    { "A_ModelName", ctx.ModelName },
                    { "A_Url", ctx.DownloadSource.GetModelfileUrl() },
                    { "A_UrlSource", DownloadSourceType },
                });
            }
        }

        /// <summary>
        /// Downloads the model file into DownloadDir, with the same resume, skip and new-download
        /// choice as the archive downloads. The task is registered in r_downloadTasks for its
        /// lifetime. The file name is the model name plus ".gguf", passed through a sanitiser.
        /// </summary>
        private async Task DownloadModelAsync(ModelPullContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "Pull" },
                    { "A_State", "Downloading" },
                    { "A_FileType", "Model" },
                    { "A_ModelName", ctx.ModelName },
                    { "A_Url", ctx.DownloadSource.GetModelUrl() },
                    { "A_UrlSource", DownloadSourceType },
                });
            IDownloadTask downloadTask = null;
            try
            {
                ctx.ProgressCallback?.SetStateMessage("ModelDownloading");
                ctx.Model.State = ModelPullState.Downloading;
                ctx.Model.ProgressValue = 0;
                OnMessageNotify("info", $"{ctx.ModelName} is downloading.");
                ctx.ModelFileName = DownloadCommonHelper.SanitizeFileName(ctx.ModelName + ".gguf");
                string downloadFilePath = Path.Combine(DownloadDir, ctx.ModelFileName);

                DownloadTempFile tempDownFile = await AiHubFactory.DefaultFileDownloader.GetDownloadTempFileAsync(downloadFilePath);

                if (tempDownFile != null)
                {
                    OnMessageNotify("info", $"{ctx.ModelName} Resume Download.");
                    downloadTask = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(downloadFilePath);
                }
                else
                {
                    string fullPath = Path.Combine(DownloadDir, ctx.ModelFileName);
                    string tempPath = Path.Combine(DownloadDir, ctx.ModelFileName + AiHubFactory.DefaultFileDownloader.DownloadTempFileExt);
                    OnMessageNotify("info", $"{ctx.ModelName} New Download.");
                    // A finished model file without a temp file is reused, and its whole progress
                    // step is credited at once.
                    if (File.Exists(fullPath) && !File.Exists(tempPath))
                    {
                        OnMessageNotify("info", $"{ctx.ModelName} downloaded.");
                        ctx.ProgressCallback?.AddCurrentValue(ctx.ModelName, 100);
                        ctx.Model.ProgressValue = 100;
                        return;
                    }
                    else
                    {
                        downloadTask = await AiHubFactory.DefaultFileDownloader.CreateDownloadTaskAsync(new FileDownloadParams()
                        {
                            DownloadUrl = ctx.DownloadSource.GetModelUrl(),
                            Dir = DownloadDir,
                            FileName = ctx.ModelFileName,
                        }, ctx.CancellationToken);
                    }
                }
                downloadTask.Tag = ctx;
                r_downloadTasks.Add(downloadTask);
                downloadTask.DownloadInfoNotify += DownloadTask_DownloadInfoNotify;
                if (!ctx.CancellationToken.IsCancellationRequested)
                {
                    await downloadTask.StartAsync();
                    if (downloadTask.State == DownloadTaskState.Error)
                    {
                        throw new Exception("download error");
                    }
                    if (!ctx.CancellationToken.IsCancellationRequested)
                    {
                        OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                            { "A_Type", "Pull" },
                            { "A_State", "Downloaded" },
                            { "A_FileType", "Model" },
                            { "A_ModelName", ctx.ModelName },
                            { "A_Url", ctx.DownloadSource.GetModelUrl() },
                            { "A_UrlSource", DownloadSourceType },
                        });
                        OnMessageNotify("info", $"{ctx.ModelName} Downloaded.");
                    }
                }
            }
            finally
            {
                if (downloadTask != null)
                {
                    r_downloadTasks.Remove(downloadTask);
                    downloadTask.Dispose();
                }
            }
        }

        /// <summary>
        /// Starts the service if needed, then moves the downloaded file into the blobs folder as
        /// "sha256-" plus the source's hash, replacing any existing file. It then asks the service
        /// to create the model from that blob. Success is reported only if some streamed result has
        /// status "success"; otherwise the model ends as Error.
        /// </summary>
        private async Task ModelDeploymentAsync(ModelPullContext ctx)
        {
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "Pull" },
                    { "A_State", "Deploying" },
                    { "A_FileType", "Model" },
                    { "A_ModelName", ctx.ModelName },
                });
            ctx.Model.State = ModelPullState.Deploying;
            ctx.ProgressCallback?.SetStateMessage("ModelDeploying");
            OnMessageNotify("info", $"{ctx.ModelName} start deployment.");
            await EnsureStartServiceAsync();
            string modelSha256Name = "sha256-" + ctx.DownloadSource.GetModelSha256();
            string tempModelPath = Path.Combine(DownloadDir, ctx.ModelFileName);
            string modelPath = Path.Combine(BlobsDir, modelSha256Name);
            Directory.CreateDirectory(BlobsDir);
            // File.Move does not overwrite, so any existing blob of that name is deleted first.
            // The move also removes the file from DownloadDir, so a later pull downloads it again.
            if (File.Exists(modelPath))
            {
                File.Delete(modelPath);
            }
            File.Move(tempModelPath, modelPath);
            // The blob is referenced with the dash turned into a colon, for example "sha256-abc"
            // becomes "sha256:abc".
            OllamaCreateParams createParams = new OllamaCreateParams() { Model = ctx.ModelName, Files = new Dictionary<string, string>() { { "gguf", modelSha256Name.Replace("-", ":") } } };
            // Fields in the config JSON are applied on top of the values set above, so the config
            // can add settings and can also override Model or Files.
            JsonConvert.PopulateObject(ctx.Modelfile, createParams);
            foreach (var createResult in r_ollamaService.Create(createParams))
            {
                // Stopping the enumeration ends the wait early. The model state is left for the
                // caller's cancellation check to reset.
                if (ctx.CancellationToken.IsCancellationRequested)  { return; }
                OnMessageNotify("info", $"{ctx.ModelName} {JsonConvert.SerializeObject(createResult)}");
                if (createResult.Status == "success")
                {
                    ctx.DeploymentSuccess = true;
                }
            }
            if (ctx.DeploymentSuccess)
            {
                OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "Pull" },
                    { "A_State", "Deployed" },
                    { "A_FileType", "Model" },
                    { "A_ModelName", ctx.ModelName },
                });
                OnMessageNotify("info", $"{ctx.ModelName} deployment completed");
                ctx.Model.State = ModelPullState.Deployed;
            }
            else
            {
                OnMessageNotify("error", $"{ctx.ModelName} deployment error");
                ctx.Model.State = ModelPullState.Error;
            }

        }


        /// <summary>
        /// Progress handler for model downloads. It reports under the model name and updates the
        /// Models entry whose name matches the context's model. The arithmetic matches the service
        /// handler: bytes fetched across all parts over the total, clamped, with only the change
        /// since the last report added.
        /// </summary>
        private void DownloadTask_DownloadInfoNotify(object sender, DownloadInfoNotifyEventArgs e)
        {
            IDownloadTask downloadTask = sender as IDownloadTask;
            ModelPullContext ctx = (ModelPullContext)downloadTask.Tag;
            if (ctx.CancellationToken.IsCancellationRequested)
            {
                downloadTask.Stop();
                return;
            }

            // If no item with that name is found, the update is dropped silently.
            var model = Models.FirstOrDefault(p => p.Info.Name == ctx.Model.Info.Name);
            if (model != null)
            {
                StringBuilder st = new StringBuilder();
                st.Append($"{model.Info.Name} downloading - State：{e.DownloadInfo.State} | Speed：{e.DownloadInfo.DownloadSpeed / 1024d / 1024d: 0.0}MB/S");
                model.DownloadInfo = e.DownloadInfo;


                if (e.DownloadInfo.State == DownloadTaskState.Downloading)
                {
                    long fileLength = e.DownloadInfo.FileInfo.Length;
                    if (fileLength > 0)//总长度
                    {
                        long pos = e.DownloadInfo.PartialFileInfos.Sum(p => p.Position - p.From);
                        double val = 100.0 * pos / fileLength;
                        val = Math.Max(0, Math.Min(val, 100));
                        ctx.ProgressCallback?.AddCurrentValue(ctx.ModelName, val - model.ProgressValue);
                        model.ProgressValue = val;
                        st.Append($" | Progress：{val:0.0}%");
                    }
                }
                else if (e.DownloadInfo.State == DownloadTaskState.Completed)
                {
                    ctx.ProgressCallback?.AddCurrentValue(ctx.ModelName, 100 - model.ProgressValue);
                    model.ProgressValue = 100;
                    st.Append($" | Progress：100%");
                }
                OnMessageNotify("progress", st.ToString());
            }

        }

        /// <summary>
        /// Adds the model file's size to the service archive's size, the latter only when the
        /// service is not installed. For example, 4,000,000,000 plus 100,000,000 gives
        /// 4,100,000,000. It runs a service check first, which can change ServiceInfo and the tag
        /// list as a side effect.
        /// </summary>
        public async Task<long> GetTotalDownloadLength(string name)
        {
            var downloadSource = GetDownloadInfo(name);
            DownloadFileInfo rep = await AiHubFactory.DefaultFileDownloader.GetFileInfoAsync(downloadSource.GetModelUrl());
            long ollamaLen = 0;
            await CheckServiceInfoAsync();
            if (!ServiceInfo.IsExists)
            {
                var ollamaDownloadSource = GetDownloadInfo("ollama");
                DownloadFileInfo repOllama = await AiHubFactory.DefaultFileDownloader.GetFileInfoAsync(ollamaDownloadSource.GetOllamaUrl());
                ollamaLen = repOllama.Length;
            }
            return rep.Length + ollamaLen;
        }

        /// <summary>
        /// Installs the service if it is missing and then pulls the model, all under one token. The
        /// service archive is downloaded first, then the config and model; the archive is extracted
        /// only after all downloads finish, and deployment comes last. Unlike PullAsync, a model in
        /// Preparing is also accepted.
        /// </summary>
        public async Task OneClickDeployAsync(string name, ProgressCallback progressCallback = null)
        {
            var item = Models.First(p => p.Info.Name == name);
            if (item.State != ModelPullState.None
               && item.State != ModelPullState.Error
               && item.State != ModelPullState.Deployed
               && item.State != ModelPullState.Preparing)
            {
                throw new InvalidOperationException("Invalid operation: The current model is deploying.");
            }
            OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                { "A_Type", "OneClickDeploy" },
                { "A_State", "Preparing" },
                { "A_ModelName", name },
                { "A_UrlSource", DownloadSourceType },
            });

            string ollamaVersion = r_ollamaService.GetOllamaVersion();
            // When the catalogue needs a newer server than the installed one, for example "0.6.0"
            // against "0.5.4", the service is stopped and its folder removed, so the check below
            // finds it missing and reinstalls it. A malformed version string throws here, before
            // any token is registered.
            if (!string.IsNullOrEmpty(ollamaVersion) && Version.Parse(item.Info.ModelServerVersion) > Version.Parse(ollamaVersion))
            {
                await StopServiceAsync();
                try
                {
                    if (Directory.Exists(ServiceDir))
                    {
                        Directory.Delete(ServiceDir, true);
                    }
                }
                catch { }
            }

            // 创建用于取消操作的 CancellationTokenSource 实例
            // 对本次操作的整个流程都负责
            CancellationTokenSource cts=new CancellationTokenSource();
            r_pullCtsDic[name] = cts;
            r_pullCallbackDic[name] = progressCallback;

            try
            {
                // 下载模型配置文件
                var downloadSource = GetDownloadInfo(name);
                Models.ModelItem model = Models.First(p => p.Info.Name == name);
                ModelPullContext ctx = new ModelPullContext()
                {
                    ModelName = name,
                    DownloadSource = downloadSource,
                    Model = model,
                    ProgressCallback = progressCallback,
                    CancellationToken = cts.Token,
                };
                _oneClickDeployContext = ctx;
                model.ProgressValue = 0;
                // The catalogue's model size is the base that the service download's weight is
                // measured against.
                long totalDownloadLength = ctx.Model.Info.Size;
                progressCallback?.Reset();
                progressCallback?.SetStep(ctx.ModelName, 1);
                progressCallback?.SetStateMessage("Preparing");
                progressCallback?.SetState(ProgressState.Downloading);
                await CheckServiceInfoAsync();
                string serviceName = "ollama";
                // 如果服务没有安装，则异步下载安装
                if (!ServiceInfo.IsExists)
                {
                    ctx.ServiceInstalling = true;
                    // The model step weighs 1. The service download weighs the service size over
                    // the model size, for example 100 over 4000 gives 0.025, and extraction adds a
                    // fixed 0.2. The callback combines these weights.
                    double serviceCurPercent = (double)r_ollamaService.Size / totalDownloadLength;
                    progressCallback?.SetStep(serviceName + "_d", serviceCurPercent);
                    progressCallback?.SetStep(serviceName + "_e", 0.2);
                }
                // Built only when the service is missing, and kept so that extraction later can
                // reuse the same archive name and token.
                ZipInstallContext ollamaInstallContext = null;
                if (!ServiceInfo.IsExists)
                {
                    ServiceInfo.State = ZipInstallState.Preparing;
                    var downloadServiceSource = GetDownloadInfo(serviceName);
                    ollamaInstallContext = new ZipInstallContext()
                    {
                        Name = serviceName,
                        DownloadSource = downloadServiceSource,
                        DownloadFileName = "ollama.zip",
                        ProgressCallback = progressCallback,
                        CancellationToken = cts.Token,
                    };
                    
                     await DownloadOllamaAsync(ollamaInstallContext);
                     if (ctx.CancellationToken.IsCancellationRequested)
                    {
                        ServiceInfo.State = ZipInstallState.None;
                        return;
                    }
                }

                await DownloadModelfileAsync(ctx);

                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ctx.Model.State = ModelPullState.None;
                    return;
                }
                await DownloadModelAsync(ctx);

                if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ctx.Model.State = ModelPullState.None;
                    return;
                }

                // From here on only extraction and deployment remain, so the caller's display
                // switches to Deploying.
                progressCallback?.SetState(ProgressState.Deploying);
                // The existence test is repeated; extraction runs only when it still reports the
                // service missing, which needs the context created above.
                if (!ServiceInfo.IsExists)
                {
                    await ExtractOllamaAsync(ollamaInstallContext);
                    if (ctx.CancellationToken.IsCancellationRequested)
                    {
                        ServiceInfo.State = ZipInstallState.None;
                        return;
                    }
                     await TryDeleteOllamaTempDownloadFile(ollamaInstallContext);

                     if (ctx.CancellationToken.IsCancellationRequested)
                    {
                        ServiceInfo.State = ZipInstallState.None;
                        return;
                    }
                    await CheckServiceInfoAsync();
                    if (ServiceInfo.IsExists)
                    {
                        OnMessageNotify("info", $"{ollamaInstallContext.Name} deployment completed");
                    }

                    // The flow stops before deployment if cancellation arrived while the service
                    // was being installed.
                    if (ctx.CancellationToken.IsCancellationRequested)
                    {
                        ctx.Model.State = ModelPullState.None;
                        return;
                    }
                }
                
                await ModelDeploymentAsync(ctx);

               if (ctx.CancellationToken.IsCancellationRequested)
                {
                    ctx.Model.State = ModelPullState.None;
                    return;
                }

                // The threshold sits just under 100, so rounding across the fractional step
                // weights does not block the Completed state.
                if (progressCallback?.ProgressValue >= 99.5)
                {
                    progressCallback.SetState(ProgressState.Completed);
                }

            }
            catch (Exception ex)
            {
                OnMessageNotify(r_analysis_string, string.Empty, new Dictionary<string, object> {
                    { "A_Type", "OneClickDeploy" },
                    { "A_State", "Error" },
                    { "A_ModelName", name },
                    { "A_Message", ex.Message }
                });
                // Unlike PullAsync, both outcomes here also update the callback, to None for a
                // cancel and Error for a failure.
                if (ex is TaskCanceledException)
                {
                    item.State = ModelPullState.None;
                    progressCallback?.SetState(ProgressState.None);
                }
                else
                {
                    progressCallback?.SetState(ProgressState.Error);
                    OnMessageNotify("error", $"{name} {ex}");
                    item.State = ModelPullState.Error;
                    throw ex;
                }
            }
            finally
            {
                r_pullCtsDic.Remove(name);
                r_pullCallbackDic.Remove(name);

                if (cts.IsCancellationRequested)
                {
                    item.State = ModelPullState.None;
                    progressCallback?.SetState(ProgressState.None);
                }
                cts.Dispose();
                // Clearing the context ends CancelOneClick's ability to mark the service as
                // cancelling for this run.
                _oneClickDeployContext = null;
            }
        }
        /// <summary>
        /// Works like CancelPull, and in addition marks the service as Cancelling when the current
        /// one-click deploy is installing it. That service check does not look at name, so any name
        /// cancels the service phase of whichever deploy is in progress.
        /// </summary>
        public void CancelOneClick(string name)
        {
            try
            {
                if (_oneClickDeployContext != null)
                {
                    if (_oneClickDeployContext.ServiceInstalling)
                    {
                        ServiceInfo.State = ZipInstallState.Cancelling;
                    }
                }

                if (r_pullCallbackDic.TryGetValue(name, out var progressCallback))
                {
                    progressCallback?.SetState(ProgressState.Cancelling);
                }

                if (r_pullCtsDic.TryGetValue(name, out var cts))
                {
                    var model = Models.FirstOrDefault(p => p.Info.Name == name);
                    if (model != null)
                    {
                        model.State = ModelPullState.Cancelling;
                    }
                    OnMessageNotify("info", $"{name} cancel pull");
                    cts.Cancel();
                    r_pullCtsDic.Remove(name);
                }
            }
            catch { }
        }



        /// <summary>
        /// First cancels every task the shared downloader owns, then runs CancelOneClick for each
        /// catalogue model under the update lock. The caller blocks until the sweep ends. Failures
        /// in either part are swallowed, so the second part runs even if the first fails.
        /// </summary>
        public void CancelAll()
        {
            try
            {
                AiHubFactory.DefaultFileDownloader.CancelAll();
            }
            catch { }

            try
            {
                Task.Run(async () =>
                {
                    using (await r_updateSyncLock.LockAsync())
                    {
                        foreach (var model in Models)
                        {
                            CancelOneClick(model.Info.Name);
                        }
                    }
                }).GetAwaiter().GetResult();
            }
            catch { }
        }
    }


}
