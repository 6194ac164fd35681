using System.Threading.Tasks;
using Torlavex.AIHelper.Models;

namespace Torlavex.AIHelper
{
    /// <summary>
    /// 文档聊天客户端接口
    /// </summary>
    public interface IDocumentChatClient : IChatClient
    {
        /// <summary>
        /// 上传文件（同步）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        DocumentUploadResponse UploadFile(string fileName);
        /// <summary>
        /// 上传文件（异步）
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        Task<DocumentUploadResponse> UploadAsync(string fileName);
    }
}
