/*
 * Checks HistoryStack's ordering and trimming with five no-op steps, counting every EventChanged
 * raise.
 */
using System.Collections.Generic;
using System.Linq;
using Lorsavo.MagicLens.MLC;
using Xunit;

namespace MagicLens.Tests
{
    public class HistoryStackTests
    {
        private class Step : IExecutable
        {
            public void Execute()
            {
            }
        }

        [Fact]
        public void PushPopPeekAndTrimKeepTheBackNavigationOrder()
        {
            var stack = new HistoryStack();
            int changes = 0;
            stack.EventChanged += (sender, args) => changes++;
            var steps = Enumerable.Range(0, 5).Select(i => new Step()).ToList<IExecutable>();
            steps.ForEach(stack.Push);

            Assert.Same(steps[4], stack.Peek());
            Assert.Same(steps[4], stack.Pop());
            Assert.Equal(4, stack.Count);

            Assert.Equal(2, stack.RemoveHistoryAfter(steps[1]));
            // ToList lists the oldest entry first; trimming after step 1 removes steps 2 and 3.
            Assert.Equal(new List<IExecutable> { steps[0], steps[1] }, stack.ToList());

            stack.Push(steps[2]);
            stack.Push(steps[3]);
            // On [0, 1, 2, 3], removing between step 3 and step 0 drops steps 1 and 2.
            Assert.Equal(2, stack.RemoveHistoryInBetween(steps[3], steps[0]));
            Assert.Equal(new List<IExecutable> { steps[0], steps[3] }, stack.ToList());

            Assert.Equal(0, stack.RemoveHistoryAfter(new Step()));
            // The count is 5 pushes, 1 pop, 1 trim, 2 pushes and 1 trim, which is 10; the no-op
            // trim for an unknown step raises nothing.
            Assert.Equal(10, changes);
        }
    }
}
