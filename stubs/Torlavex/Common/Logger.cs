// Stand-in for the vendor framework's developer logger: writes to the debug output.
namespace Torlavex.Common
{
    public static class TorlavexDev
    {
        public static class Logger
        {
            public static void Debug(string message, string tag = null)
            {
                System.Diagnostics.Debug.WriteLine($"[{tag}] {message}");
            }
        }
    }
}
