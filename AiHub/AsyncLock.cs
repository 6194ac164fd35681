using System;
using System.Threading;
using System.Threading.Tasks;

namespace AiHub
{
    // async 友好的互斥锁
    public class AsyncLock
    {
        /// <summary>
        /// One slot makes this a mutex that awaits instead of blocking a thread.
        /// </summary>
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task<IDisposable> LockAsync()
        {
            await semaphore.WaitAsync();
            // The lock is held until the returned object is disposed; disposing it twice releases
            // twice.
            return new Releaser(semaphore);
        }

        // 内部释放器：IDisposable，用于 using 后释放锁
        private class Releaser : IDisposable
        {
            private readonly SemaphoreSlim semaphore;

            public Releaser(SemaphoreSlim semaphore)
            {
                this.semaphore = semaphore;
            }

            public void Dispose()
            {
                semaphore.Release();
            }
        }
    }
}
