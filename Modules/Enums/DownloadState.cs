// 首页的部署状态与 AiHub.ProgressState 是同一组状态（NotDownloaded/Downloading/Deploying/
// Downloaded/Cancelling 是它的别名），HomePageViewModel 直接把 ProgressCallback.State 赋给它。
global using DownloadState = AiHub.ProgressState;
