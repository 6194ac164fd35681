using System;
using System.Threading.Tasks;

namespace DeepSeekDeploy.Controls
{
    /// <summary>
    /// 异步任务队列：按加入顺序逐个执行，前一个结束（成功或失败）后才开始下一个。
    /// </summary>
    public class AsyncTaskQueue
    {
        private readonly object _lock = new object();
        private Task _last = Task.CompletedTask;

        /// <summary>
        /// 加入队列；返回的任务在这项工作完成时结束。
        /// </summary>
        public Task EnqueueTask(Func<Task> work)
        {
            lock (_lock)
            {
                // A failed item does not stop the ones queued after it.
                _last = _last.ContinueWith(_ => work(), TaskScheduler.Default).Unwrap();
                return _last;
            }
        }
    }
}
