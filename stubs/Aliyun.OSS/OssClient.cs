// Stand-in for the Aliyun OSS client: no cloud is called. The object bucket/key is read from the
// file <ALIYUN_OSS_LOCAL_DIR>/<bucket>/<key> on this machine; endpoint and keys are not used.
using System;
using System.IO;

namespace Aliyun.OSS
{
    public class OssClient
    {
        /// <summary>Environment variable naming the local folder that holds the buckets.</summary>
        public const string LocalDirVariable = "ALIYUN_OSS_LOCAL_DIR";

        public OssClient(string endpoint, string accessKeyId, string accessKeySecret)
        {
        }

        public OssObject GetObject(string bucketName, string key)
        {
            var root = Environment.GetEnvironmentVariable(LocalDirVariable);
            if (string.IsNullOrEmpty(root))
                throw new InvalidOperationException(LocalDirVariable + " is not set: no OSS object store is available.");
            var path = Path.Combine(root, bucketName, key.Replace('/', Path.DirectorySeparatorChar));
            return new OssObject { Content = File.OpenRead(path) };
        }
    }

    public class OssObject
    {
        public Stream Content { get; internal set; }
    }
}
