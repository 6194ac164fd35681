// 007's views name this namespace in their usings but use nothing from it.
namespace DeepSeekDeploy.Resources.Helpers { internal static class NamespaceMarker { } }
