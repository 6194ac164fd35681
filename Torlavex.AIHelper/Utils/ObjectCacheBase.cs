/*
 * Keyed cache that creates an object on first request and disposes it once it has not been
 * requested for the expiry time. Get and the expiry sweep share one lock over the dictionary, and
 * a repeating timer runs the sweep. The expiry is at least 10 seconds, and changing it restarts
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;

namespace Torlavex.AIHelper.Utils
{
    /// <summary>
    /// 对象缓存基类。
    /// </summary>
    /// <typeparam name="T">对象的类型。</typeparam>
    internal abstract class ObjectCacheBase<T>
        where T : class
    {
        /// <summary>
        /// Guards the dictionary for both Get and the timer's sweep, which runs on a thread-pool
        /// thread.
        /// </summary>
        protected readonly object r_cache_object = new object();
        protected readonly Dictionary<string, CacheItem> r_caches = new Dictionary<string, CacheItem>();
        /// <summary>
        /// Default expiry of 120 seconds.
        /// </summary>
        private TimeSpan _expirationTime = TimeSpan.FromSeconds(60*2);
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, hence the lock in the
        /// handler.
        /// </summary>
        protected Timer _timer;

        /// <summary>
        /// 创建一个新的对象缓存池类的实例。
        /// </summary>
        public ObjectCacheBase()
        {
            // Runs before a derived constructor body, so a subclass that sets ExpirationTime there
            // replaces this first timer.
            InitTimer();
        }

        protected virtual void InitTimer()
        {
            // The previous timer is stopped and disposed so that only one sweep timer exists.
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }

            _timer = new Timer();
            // Sweep interval is the expiry plus 2 seconds: 120 s gives 122000 ms, so an unused
            // entry can stay up to about 242 seconds before removal.
            _timer.Interval = ExpirationTime.TotalMilliseconds + 2000;
            _timer.Elapsed += Timer_Elapsed;
            _timer.AutoReset = true;
            _timer.Start();
        }

        /// <summary>
        /// 获取或设置过期的时间。默认为120秒（2分钟）的过期时间，最小值为10秒。
        /// </summary>
        public TimeSpan ExpirationTime
        {
            get
            {
                // The getter clamps too, so the value read is never below 10 seconds.
                if (_expirationTime.TotalSeconds < 10)
                {
                    _expirationTime = TimeSpan.FromSeconds(10);
                }

                return _expirationTime;
            }
            set
            {
                // Values under 10 seconds are stored as 10 seconds, e.g. 3 s becomes 10 s.
                if (value.TotalSeconds < 10)
                {
                    _expirationTime = TimeSpan.FromSeconds(10);
                }
                else
                {
                    _expirationTime = value;
                }

                // Every set restarts the timer, even when the value is unchanged.
                InitTimer();
            }
        }
        
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Same lock as Get, so an entry is never removed while it is being looked up or
            // created.
            lock (r_cache_object)
            {
                ExpiredCallback();
            }
        }

        /// <summary>
        /// 获取过期的回调。
        /// </summary>
        protected virtual void ExpiredCallback()
        {
            // The expired entries are copied to an array first, because removing from a dictionary
            // while enumerating it throws; times are local DateTime.Now.
            foreach (var item in r_caches.Where(p => p.Value.LastGetTime + ExpirationTime <= DateTime.Now).ToArray())
            {
                // Removed before disposal, so a later Get with the same key creates a new
                // instance.
                r_caches.Remove(item.Key);

                // Errors from Dispose are swallowed so one failing object does not stop the sweep.
                try
                {
                    if (item.Value.Instance is IDisposable d)
                    {
                        d.Dispose();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// 创建一个新的对象实例。
        /// </summary>
        /// <returns>返回对象的实例。</returns>
        protected abstract T CreateNewInstance();

        /// <summary>
        /// 获取缓存中的默认对象实例，如果不存在则创建一个新的实例对象。
        /// </summary>
        /// <returns>返回对象的实例。</returns>
        public T Get()
        {
            // All callers without a key share the single "default" entry.
            return Get("default");
        }

        /// <summary>
        /// 获取缓存中指定键值的对象实例，如果不存在则创建一个新的实例对象。
        /// </summary>
        /// <param name="key">对象的键。</param>
        /// <returns>返回对象的实例。</returns>
        public T Get(string key)
        {
            // Null, empty or whitespace keys throw ArgumentException.
            if (string.IsNullOrWhiteSpace(key))
            {
                throw new ArgumentException("key");
            }

            lock (r_cache_object)
            {
                // Creation happens under the lock, so concurrent Get calls with the same key
                // receive one instance.
                if (!r_caches.TryGetValue(key, out var item))
                {
                    item = new CacheItem()
                    {
                        Instance = CreateNewInstance()
                    };
                    r_caches[key] = item;
                }

                // Every Get refreshes the time, so expiry counts from the last request, not from
                // creation.
                item.LastGetTime = DateTime.Now;
                return item.Instance;
            }
        }

        /// <summary>
        /// Cache entry pairing an instance with its last request time, which the sweep compares
        /// against the expiry.
        /// </summary>
        protected class CacheItem
        {
            public T Instance { get; set; }

            public DateTime LastGetTime { get; set; }
        }
    }
}
