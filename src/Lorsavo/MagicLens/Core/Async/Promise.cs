/*
 * Builds promises that are already resolved or rejected, and joins several promises into one
 * promise of an array. Sync relies on callbacks running at once for a promise that has already
 * settled, and on a promise keeping only its first settlement.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lorsavo.MagicLens.Core.Async
{
    /// <summary>
    /// Makes settled promises and joins promises.
    /// </summary>
    public static class Promise
    {
        public static IPromise<T> Resolved<T>(T value)
        {
            var promise = new Promise<T>();
            promise.Resolve(value);
            return promise;
        }

        public static IPromise<T> Rejected<T>(Exception error)
        {
            var promise = new Promise<T>();
            promise.Reject(error);
            return promise;
        }

        /// <summary>
        /// Resolves with all values, in order, once every promise has resolved; rejects with the first rejection.
        /// </summary>
        public static IPromise<T[]> Sync<T>(IEnumerable<IPromise<T>> promises)
        {
            // The sequence is read once, so the count and the slots stay fixed even if the
            // sequence is lazy.
            var all = promises.ToList();
            var result = new Promise<T[]>();
            var values = new T[all.Count];
            int pending = all.Count;
            // With no promises, the result resolves immediately with an empty array.
            if (pending == 0)
            {
                result.Resolve(values);
            }
            for (int i = 0; i < all.Count; i++)
            {
                // The index is copied per iteration, so each callback fills its own slot; values
                // keep input order whatever order the promises resolve in.
                int index = i;
                all[i].OnResolved(value =>
                {
                    values[index] = value;
                    if (--pending == 0)
                    {
                        result.Resolve(values);
                    }
                });
                // The first rejection rejects the result; later rejections, or a resolve after
                // one, are ignored because the result settles only once.
                all[i].Catch(result.Reject);
            }
            return result;
        }

        public static IPromise<T[]> Sync<T>(params IPromise<T>[] promises)
        {
            return Sync((IEnumerable<IPromise<T>>)promises);
        }
    }
}
