// The program names this namespace in usings and uses nothing from it.
namespace DeepSeekDeployModels.Repositories { internal static class NamespaceMarker { } }
