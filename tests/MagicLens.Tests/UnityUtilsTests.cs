/*
 * Tests that a provider's dispatcher queues actions, whether from the main thread, a worker thread
 * or an update handler, and runs them on the main thread at a later frame step, and that a
 * coroutine yielding a promise's WaitFor resumes once the promise resolves. EngineHost.Reset
 * starts each test, and Step or RunFrames advance frames so that queued work can run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorsavo.MagicLens.Core.Async;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;
using Xunit;

namespace MagicLens.Tests
{
    public class UnityUtilsTests
    {
        private class Owner : MonoBehaviour
        {
        }

        [Fact]
        public void DispatchRunsQueuedActionsOnTheMainThreadInTheNextFrame()
        {
            EngineHost.Reset();
            IUnityProvider provider = UnityProvider.Create(new GameObject("Setup").AddComponent<Owner>());
            int mainThread = Environment.CurrentManagedThreadId;
            var ran = new List<string>();
            provider.Dispatcher.Dispatch(() => ran.Add("main on " + Environment.CurrentManagedThreadId));
            // Wait blocks until the worker has queued its action, so the later assertion expects
            // it to run on the main thread's id.
            Task.Run(() => provider.Dispatcher.Dispatch(() => ran.Add("worker on " + Environment.CurrentManagedThreadId))).Wait();
            bool dispatchedInFrame = false;
            provider.UpdateEvent += () =>
            {
                // The flag queues exactly one action, from the first update; the test expects it
                // to run a step later, in frame 2.
                if (!dispatchedInFrame)
                {
                    dispatchedInFrame = true;
                    provider.Dispatcher.Dispatch(() => ran.Add("from frame " + Time.frameCount));
                }
            };
            Assert.Empty(ran);

            EngineHost.Step();
            Assert.Equal(new[] { "main on " + mainThread, "worker on " + mainThread }, ran);

            EngineHost.Step();
            // Index 2 follows the two earlier entries.
            Assert.Equal("from frame 2", ran[2]);
        }

        [Fact]
        public void WaitForLetsACoroutineContinueAfterThePromiseSettles()
        {
            EngineHost.Reset();
            Owner owner = new GameObject("Owner").AddComponent<Owner>();
            // The resolve delegate is captured so the promise can be settled later.
            ResolveDelegate<string> resolve = null;
            IPromise<string> promise = Promise<string>.Create((res, rej) => resolve = res);
            var log = new List<string>();
            owner.StartCoroutine(Wait(owner, promise, log));

            // While the promise is pending, three frames pass with only "waiting" logged.
            EngineHost.RunFrames(3);
            Assert.Equal(new[] { "waiting" }, log);

            resolve("data");
            EngineHost.Step();
            Assert.Equal(new[] { "waiting", "got data" }, log);
        }

        private static IEnumerator Wait(MonoBehaviour owner, IPromise<string> promise, List<string> log)
        {
            log.Add("waiting");
            yield return promise.WaitFor(owner);
            log.Add("got " + promise.Data);
        }
    }
}
