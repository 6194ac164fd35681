namespace Torlavex.AI.RAG.Enums
{
    // 枚举目前都在 Torlavex.AI.RAG.Entities（DocStatus）。命名空间只有在程序集里含有类型时才能被
    // 其他程序集 using，故留一个内部占位类型。
    internal static class NamespaceAnchor
    {
    }
}
