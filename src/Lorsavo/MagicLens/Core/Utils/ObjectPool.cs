using System;
using System.Collections.Generic;

namespace Lorsavo.MagicLens.Core.Utils
{
    /// <summary>
    /// Keeps objects that are free for reuse and creates a new one when none is free.
    /// </summary>
    public class ObjectPool<T>
    {
        private readonly Func<T> create;
        private readonly Stack<T> freeObjects = new Stack<T>();

        public ObjectPool(Func<T> create)
        {
            this.create = create;
        }

        public T GetObject()
        {
            return freeObjects.Count > 0 ? freeObjects.Pop() : create();
        }

        public void Insert(T obj)
        {
            freeObjects.Push(obj);
        }

        /// <summary>
        /// Hands every free object to destroy and empties the pool.
        /// </summary>
        public void Clear(Action<T> destroy)
        {
            while (freeObjects.Count > 0)
            {
                destroy(freeObjects.Pop());
            }
        }
    }
}
