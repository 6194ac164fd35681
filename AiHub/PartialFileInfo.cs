using Newtonsoft.Json;

namespace AiHub;

/// <summary>
/// 文件的一个片段：From、To 为起止字节（含），Position 为下一个要写入的字节
/// </summary>
public class PartialFileInfo
{
    public long From { get; set; }
    /// <summary>
    /// -1 when the file length is unknown.
    /// </summary>
    public long To { get; set; }
    public long Position { get; set; }

    [JsonIgnore]
    public bool IsCompleted => To >= 0 && Position > To;
}
