/*
 * Reads a text object from an OSS bucket as UTF-8. Each CreateClient call first fetches the access
 * secret asynchronously through AppManager and stores it in a static field. It then builds a new
 * OssClient from the fixed endpoint, key id and that secret. ReadJsonFromOss therefore makes a
 * fresh client and secret request on every call, and it reads the whole object into one string.
 */
using Aliyun.OSS;
using Torlavex.AppBase;
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace DeepSeekDeploy.Controls.Additive
{
    public class OssHelper
    {
        // 配置信息
        private static readonly string Endpoint = "oss-cn-hangzhou.aliyuncs.com"; // OSS域名
        private static readonly string AccessKeyId = "YOUR_ACCESS_KEY_ID";
        //AccessKeySecret改为通过请求的方式获取
        private static string AccessKeySecret = "";
        private static readonly string BucketName = "app-config-bucket";

        private static async Task GetAccessKeySecret()
        {
            // If the secret request throws, the exception is dropped and the static field keeps
            // whatever value it held before.
            try
            {
                AccessKeySecret = await AppManager.Current.GetAliOssAccessSecretKeyAsync("YOUR_ACCESS_KEY_ID", "YOUR_APP_SECRET");
            }
            catch (Exception)
            {
            }
        }

        // 创建OSS客户端实例
        //AccessKeySecret改为通过请求的方式获取
        public static async Task<OssClient> CreateClient()
        {
            await GetAccessKeySecret();
            return new OssClient(Endpoint, AccessKeyId, AccessKeySecret);
        }

        // 从OSS读取JSON文件
        public static async Task<string> ReadJsonFromOss(string objectKey)
        {
            var client = await CreateClient();
            var obj = client.GetObject(BucketName, objectKey);
            using (var stream = obj.Content)
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
