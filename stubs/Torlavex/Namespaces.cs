// Stand-in for vendor framework namespaces that the program names in usings but uses nothing from.
namespace Torlavex.AppBase.Extends { internal static class NamespaceMarker { } }
namespace Torlavex.AppBase.Subscribe { internal static class NamespaceMarker { } }
namespace Torlavex.AppBase.Web { internal static class NamespaceMarker { } }
namespace Torlavex.AppBase.Pay.Payment { internal static class NamespaceMarker { } }
namespace Torlavex.Common.Helper { internal static class NamespaceMarker { } }
namespace Torlavex.Extensions { internal static class NamespaceMarker { } }
namespace Torlavex.Tools { internal static class NamespaceMarker { } }
namespace Torlavex.UI.AutoUpgrade { internal static class NamespaceMarker { } }
namespace Torlavex.UI.Controls { internal static class NamespaceMarker { } }
namespace Torlavex.UI.WPFEx { internal static class NamespaceMarker { } }
namespace Torlavex.Models.Dtos { internal static class NamespaceMarker { } }
namespace Torlavex.Models.Agents.BasisApis.UpdateUserInfo { internal static class NamespaceMarker { } }
