/*
 * Promise<T> keeps one outcome: Settle records the data or the error once and runs the queued
 * handlers, and AddHandler queues a handler or runs it at once if the promise has settled. Then,
 * ThenP, Catch and the Recover methods each return a new promise. Their handler either forwards
 * this promise's data or error, or feeds it to the callback. The P variants make the new promise
 * follow the inner promise the callback returns. Handlers run synchronously inside the call that
 * settles the promise.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Async
{
    /// <summary>
    /// A promise that settles once: the first Resolve or Reject wins, later ones are ignored.
    /// Callbacks run in the order they were added, at the moment the promise settles or at once if it already has.
    /// </summary>
    public class Promise<T> : IPromise<T>
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        #region Fields

        private bool isSettled;
        private T data;
        private Exception error;
        /// <summary>
        /// Set to null once settled; AddHandler checks isSettled first, so the null list is never
        /// touched.
        /// </summary>
        private List<Action> handlers = new List<Action>();

        #endregion

        #region Create

        /// <summary>
        /// Creates a promise and hands its resolve and reject functions to the executor;
        /// an exception thrown by the executor rejects the promise.
        /// </summary>
        public static IPromise<T> Create(Action<ResolveDelegate<T>, RejectDelegate> executor)
        {
            var promise = new Promise<T>();
            try
            {
                // The executor gets method groups bound to this promise, so calling them settles
                // it like the internal Resolve and Reject methods.
                executor(promise.Resolve, promise.Reject);
            }
            catch (Exception e)
            {
                promise.Reject(e);
            }
            return promise;
        }

        #endregion

        #region Settle

        internal void Resolve(T value)
        {
            Settle(value, null);
        }

        internal void Reject(Exception exception)
        {
            // A null exception is replaced because every handler tells rejection from resolution
            // by error being non-null.
            Settle(default(T), exception ?? new Exception("Promise rejected without an exception"));
        }

        private void Settle(T value, Exception exception)
        {
            if (isSettled)
            {
                return;
            }
            isSettled = true;
            data = value;
            error = exception;

            // The list is detached first; a handler added while these run sees isSettled and runs
            // at once instead of changing the list being enumerated.
            var settledHandlers = handlers;
            handlers = null;
            foreach (var handler in settledHandlers)
            {
                handler();
            }
        }

        private void AddHandler(Action handler)
        {
            if (isSettled)
            {
                handler();
            }
            else
            {
                handlers.Add(handler);
            }
        }

        #endregion

        #region IPromise

        public T Data
        {
            get { return data; }
        }

        public IPromise<TOut> Then<TOut>(Func<T, TOut> onResolved)
        {
            var next = new Promise<TOut>();
            AddHandler(() =>
            {
                // A rejection passes down the chain unchanged without calling onResolved.
                if (error != null)
                {
                    next.Reject(error);
                    return;
                }
                TOut value;
                try
                {
                    // An exception from the callback rejects the next promise instead of escaping
                    // into Settle.
                    value = onResolved(data);
                }
                catch (Exception e)
                {
                    next.Reject(e);
                    return;
                }
                next.Resolve(value);
            });
            return next;
        }

        public IPromise<TOut> ThenP<TOut>(Func<T, IPromise<TOut>> onResolved)
        {
            var next = new Promise<TOut>();
            AddHandler(() =>
            {
                if (error != null)
                {
                    next.Reject(error);
                    return;
                }
                IPromise<TOut> inner;
                try
                {
                    inner = onResolved(data);
                }
                catch (Exception e)
                {
                    next.Reject(e);
                    return;
                }
                // The next promise settles only when the inner promise does, so chains wait for
                // asynchronous steps.
                next.Follow(inner);
            });
            return next;
        }

        public IPromise<T> Catch(Action<Exception> onRejected)
        {
            var next = new Promise<T>();
            AddHandler(() =>
            {
                if (error == null)
                {
                    next.Resolve(data);
                    return;
                }
                try
                {
                    onRejected(error);
                }
                catch (Exception e)
                {
                    next.Reject(e);
                    return;
                }
                // Catch only observes: after the callback runs, the original error is passed on,
                // so it does not recover; a resolved value passes through.
                next.Reject(error);
            });
            return next;
        }

        public IPromise<T> Recover(Func<Exception, T> onRejected)
        {
            // Wraps the callback's plain value in a resolved promise so RecoverP's handling
            // applies, including its rejection if the callback throws.
            return RecoverP(e => Promise.Resolved(onRejected(e)));
        }

        public IPromise<T> RecoverP(Func<Exception, IPromise<T>> onRejected)
        {
            var next = new Promise<T>();
            AddHandler(() =>
            {
                if (error == null)
                {
                    next.Resolve(data);
                    return;
                }
                IPromise<T> inner;
                try
                {
                    inner = onRejected(error);
                }
                catch (Exception e)
                {
                    next.Reject(e);
                    return;
                }
                next.Follow(inner);
            });
            return next;
        }

        public void OnResolved(Action<T> onResolved)
        {
            AddHandler(() =>
            {
                // Rejection is ignored here, and callback exceptions are logged rather than passed
                // on, since no promise is returned.
                if (error != null)
                {
                    return;
                }
                try
                {
                    onResolved(data);
                }
                catch (Exception e)
                {
                    Log.Error("Exception in a promise's OnResolved callback", e);
                }
            });
        }

        public Coroutine WaitFor(MonoBehaviour behaviour)
        {
            // The coroutine yields once per frame until the promise settles; it yields no value,
            // so callers read Data or the error afterward.
            return behaviour.StartCoroutine(WaitUntilSettled());
        }

        #endregion

        private IEnumerator WaitUntilSettled()
        {
            while (!isSettled)
            {
                yield return null;
            }
        }

        /// <summary>
        /// Settles this promise as the given one settles.
        /// </summary>
        private void Follow(IPromise<T> other)
        {
            // Settles this promise with the inner promise's value or error, whichever comes; the
            // promise that Catch returns is not kept.
            other.OnResolved(Resolve);
            other.Catch(Reject);
        }
    }
}
