// Namespaces that 007's usings name but use nothing from.
namespace Modules.Event { internal static class NamespaceMarker { } }
namespace Modules.InstallProvider { internal static class NamespaceMarker { } }
namespace Modules.InternetServer { internal static class NamespaceMarker { } }
namespace Modules.Models.UserInfos { internal static class NamespaceMarker { } }
namespace Modules.Pay { internal static class NamespaceMarker { } }
namespace Modules.Properties { internal static class NamespaceMarker { } }
namespace Modules.Agents.ViewModels.MessageBoxes.UserInfos { internal static class NamespaceMarker { } }
// GlobalSelectionService is DeepSeekDeploy.Resources.Helpers.GlobalSelectionService.
namespace DeepSeekDeploy.Modules.Tools { internal static class NamespaceMarker { } }
// Named in DeployModelViewModel's usings; 004's helpers live in DeepSeekDeploy.Controls.Helpers.
namespace DeepSeekDeploy.Controls.Helper { internal static class NamespaceMarker { } }
