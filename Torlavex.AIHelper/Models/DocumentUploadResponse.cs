/*
 * Result of a document upload: a success flag and error text, set only from inside the library.
 */
namespace Torlavex.AIHelper.Models
{
    /// <summary>
    /// 文档上传回复结果类。
    /// </summary>
    public class DocumentUploadResponse
    {
        public bool Success { get; internal set; }

        public string ErrorMessage { get; internal set; }
    }
}
