// Stand-in for FreeSql.Internal.ObjectPool: Ado.MasterPool.Get() hands out an open connection that Dispose gives back.
using System;

namespace FreeSql.Internal.ObjectPool
{
    public class Object<T> : IDisposable
    {
        private readonly Action<T> _return;
        private bool _returned;

        internal Object(T value, Action<T> giveBack)
        {
            Value = value;
            _return = giveBack;
        }

        public T Value { get; }

        public void Dispose()
        {
            if (_returned) return;
            _returned = true;
            _return(Value);
        }
    }

    public class ObjectPool<T>
    {
        private readonly Func<T> _create;
        private readonly Action<T> _return;

        internal ObjectPool(Func<T> create, Action<T> giveBack)
        {
            _create = create;
            _return = giveBack;
        }

        /// <summary>
        /// Get always makes a new object here, while FreeSql's pool reuses the objects given back
        /// to it.
        /// </summary>
        public Object<T> Get() => new Object<T>(_create(), _return);
    }
}
