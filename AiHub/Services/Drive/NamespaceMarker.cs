namespace AiHub.Services.Drive;

/// <summary>
/// The RAG view models of the controls import this namespace but use none of its members; this
/// type only makes the namespace exist.
/// </summary>
public static class NamespaceMarker
{
}
