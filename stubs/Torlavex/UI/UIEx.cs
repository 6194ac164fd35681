// Stand-in for the vendor framework's UI-thread helper.
using System;
using System.Threading.Tasks;
using System.Windows;

namespace Torlavex.UI
{
    public static class UIEx
    {
        /// <summary>Runs the action on the UI thread: at once when already there (or when there is no application).</summary>
        public static Task RunOnUI(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.InvokeAsync(action).Task;
        }

        public static Task RunOnUI(Func<Task> func)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                return func();
            }
            return dispatcher.InvokeAsync(func).Task.Unwrap();
        }
    }
}
