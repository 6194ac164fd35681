using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace AiHub;

/// <summary>
/// 下载中的临时文件。The file holds the data at its own offsets, followed by this object as JSON
/// and the JSON's byte length (8 bytes), so a stopped download resumes from the recorded positions.
/// </summary>
public class DownloadTempFile
{
    public DownloadFileInfo FileInfo { get; set; }
    public List<PartialFileInfo> PartialFileInfos { get; set; } = [];

    internal byte[] ToTrailer()
    {
        var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this));
        var trailer = new byte[json.Length + 8];
        Array.Copy(json, trailer, json.Length);
        Array.Copy(BitConverter.GetBytes((long)json.Length), 0, trailer, json.Length, 8);
        return trailer;
    }

    /// <summary>
    /// Null when the file is missing or holds no valid record (for example a download that could
    /// not be resumed and so never wrote one).
    /// </summary>
    internal static DownloadTempFile Read(string tempPath)
    {
        try
        {
            if (File.Exists(tempPath) == false)
            {
                return null;
            }
            using var fs = new FileStream(tempPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (fs.Length < 8)
            {
                return null;
            }
            var lenBytes = new byte[8];
            fs.Position = fs.Length - 8;
            fs.Read(lenBytes, 0, 8);
            long len = BitConverter.ToInt64(lenBytes, 0);
            if (len <= 0 || len > fs.Length - 8)
            {
                return null;
            }
            var json = new byte[len];
            fs.Position = fs.Length - 8 - len;
            fs.Read(json, 0, json.Length);
            var ret = JsonConvert.DeserializeObject<DownloadTempFile>(Encoding.UTF8.GetString(json));
            // The record sits right after the data, so the data length must match the file length.
            if (ret?.FileInfo?.IsResumable != true || ret.FileInfo.Length != fs.Length - 8 - len || ret.PartialFileInfos.Count == 0)
            {
                return null;
            }
            return ret;
        }
        catch
        {
            return null;
        }
    }
}
