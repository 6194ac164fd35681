namespace DeepSeekDeploy.Config;

/// <summary>
/// 应用商店信息
/// </summary>
public static class AppStore
{
    /// <summary>
    /// 程序的包名（下载服务按包名签发下载地址）
    /// </summary>
    public const string PackageName = "DeepSeekDeploy";
}
