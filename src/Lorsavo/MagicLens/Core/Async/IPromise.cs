using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Async
{
    /// <summary>
    /// The result of an operation that settles later: resolved with a value or rejected with an exception.
    /// Callbacks added after the promise has settled run at once.
    /// </summary>
    public interface IPromise<T>
    {
        /// <summary>
        /// The value once resolved, otherwise the default of T.
        /// </summary>
        T Data { get; }

        /// <summary>
        /// Maps the value; an exception thrown by the callback rejects the returned promise.
        /// </summary>
        IPromise<TOut> Then<TOut>(Func<T, TOut> onResolved);

        /// <summary>
        /// Continues with the promise the callback returns.
        /// </summary>
        IPromise<TOut> ThenP<TOut>(Func<T, IPromise<TOut>> onResolved);

        /// <summary>
        /// Runs the callback on rejection and passes the rejection on.
        /// </summary>
        IPromise<T> Catch(Action<Exception> onRejected);

        /// <summary>
        /// Turns a rejection into the value the callback returns.
        /// </summary>
        IPromise<T> Recover(Func<Exception, T> onRejected);

        /// <summary>
        /// Turns a rejection into the promise the callback returns.
        /// </summary>
        IPromise<T> RecoverP(Func<Exception, IPromise<T>> onRejected);

        /// <summary>
        /// Runs the callback with the value once resolved.
        /// </summary>
        void OnResolved(Action<T> onResolved);

        /// <summary>
        /// A coroutine on the behaviour that ends once the promise has settled: yield it to wait for the promise.
        /// </summary>
        Coroutine WaitFor(MonoBehaviour behaviour);
    }
}
