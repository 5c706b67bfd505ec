/*
 * Tests a promise chain from start to end: values mapped through Then and ThenP, an exception
 * turned into a rejection, Catch passing a rejection on, and Recover and RecoverP replacing an
 * error with a value. It also checks that a second resolve is ignored and that callbacks added
 * after settling run immediately.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Async;
using Xunit;

namespace MagicLens.Tests
{
    public class PromiseTests
    {
        [Fact]
        public void ChainPassesValuesErrorsAndRecoveries()
        {
            // The resolve callback is kept so the test decides when the source settles; nothing
            // runs before resolve(41) is called.
            ResolveDelegate<int> resolve = null;
            IPromise<int> source = Promise<int>.Create((res, rej) => resolve = res);
            var seen = new List<string>();

            source.Then(n => n + 1)
                .ThenP(n => Promise.Resolved("v" + n))
                .OnResolved(s => seen.Add(s));
            // A throwing Then rejects its promise with that exception, for example "boom".
            IPromise<int> failed = source.Then<int>(n => { throw new InvalidOperationException("boom"); });
            // Then(n => n * 10) is skipped on a rejected promise. Catch sees "boom", but its
            // result stays rejected, which is why Recover on the next line still runs and yields
            // -1.
            IPromise<int> caught = failed.Then(n => n * 10).Catch(e => seen.Add("caught " + e.Message));
            caught.Recover(e => -1).OnResolved(n => seen.Add("recovered " + n));

            Assert.Empty(seen);
            resolve(41);
            // A second resolve is ignored: Data stays 41 and no callback runs again.
            resolve(99);
            // Trace: 41 → Then gives 42 → ThenP gives "v42". The same 41 makes the throwing Then
            // reject with "boom", which Catch records and Recover turns into -1.
            Assert.Equal(new[] { "v42", "caught boom", "recovered -1" }, seen);
            Assert.Equal(41, source.Data);

            // Callbacks added after settling run at once.
            source.OnResolved(n => seen.Add("late " + n));
            failed.Catch(e => seen.Add("late " + e.Message));
            Promise.Rejected<int>(new Exception("x")).RecoverP(e => Promise.Resolved(7)).OnResolved(n => seen.Add("late " + n));
            // The late entries follow the three from the first settle, so they are read from index
            // 3.
            Assert.Equal(new[] { "late 41", "late boom", "late 7" }, seen.GetRange(3, 3));
        }
    }
}
