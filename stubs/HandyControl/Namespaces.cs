// Stand-in for HandyControl namespaces that the program names in usings but uses nothing from.
// (Event-to-command in XAML: MvvmLightLibs brings System.Windows.Interactivity and
// GalaSoft.MvvmLight.Command.EventToCommand with PassEventArgsToCommand.)
namespace HandyControl.Data { internal static class NamespaceMarker { } }
namespace HandyControl.Tools { internal static class NamespaceMarker { } }
namespace HandyControl.Interactivity { internal static class NamespaceMarker { } }
