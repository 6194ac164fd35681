namespace Torlavex.AIHelper
{
    /// <summary>
    /// PPT创建器
    /// </summary>
    public interface IPPTCreator : IDocumentCreator
    {
        /// <summary>
        /// 保存到PPT
        /// </summary>
        void SaveToPPT(string pptTemplateFile);
    }
}
