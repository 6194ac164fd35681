using Newtonsoft.Json;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;

namespace DeepSeekDeployModels.Helper
{
    /// <summary>
    /// Keeps a value as GZip-compressed JSON bytes (the conversation in its MessageCollection row).
    /// </summary>
    public class ZipByteHelper
    {
        /// <summary>
        /// 序列化并压缩
        /// </summary>
        public async Task<byte[]> SerializeAndCompressAsync<T>(T data)
        {
            byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(data));
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
                {
                    await gzip.WriteAsync(json, 0, json.Length);
                }
                return output.ToArray();
            }
        }

        /// <summary>
        /// 解压并反序列化; null or empty bytes give default(T)
        /// </summary>
        public async Task<T> DecompressAndDeserializeAsync<T>(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return default;
            using (var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            using (var json = new MemoryStream())
            {
                await input.CopyToAsync(json);
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(json.ToArray()));
            }
        }
    }
}
