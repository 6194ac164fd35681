/*
 * Runs actions through a replaceable executor. Before InitializeWithDispatcher is called, each
 * action runs inline on the caller's thread. After the call, it runs inline on the captured
 * dispatcher's thread and is queued asynchronously from any other thread.
 */
using System;
using System.Windows.Threading;

namespace DeepSeekDeploy.Controls.Additive
{
    // 提供一个静态类或扩展方法，用于在应用程序启动时初始化 Dispatcher
    public static class ExecuteHelper
    {
        // 静态类：在 App.OnStartup 中调用
        public static void InitializeWithDispatcher()
        {
            // CurrentDispatcher belongs to the calling thread, so this must be called on the UI
            // thread.
            var dispatcher = Dispatcher.CurrentDispatcher;
            executor = action =>
            {
                if (dispatcher.CheckAccess())
                    action();
                else
                    dispatcher.BeginInvoke(action);
            };
        }

        // 抽象的执行方法
        static Action<Action> executor = action => action(); // 默认为直接执行

        // 扩展方法
        public static void OnUIThread(this Action action)
        {
            executor(action);
        }
    }
}
