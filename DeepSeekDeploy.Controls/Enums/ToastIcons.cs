/*
 * Enumerates five icon kinds, with None as the zero default.
 */
namespace DeepSeekDeploy.Controls.Enums
{
    public enum ToastIcons
    {
        None,
        Information,
        Error,
        Warning,
        Busy
    }
}
