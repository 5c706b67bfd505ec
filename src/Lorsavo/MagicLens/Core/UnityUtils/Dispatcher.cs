using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// Queues actions from any thread and runs them on the main thread in the next frame.
    /// </summary>
    public class Dispatcher
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

        /// <summary>
        /// Runs the action on the main thread in the next frame. May be called from any thread.
        /// </summary>
        public void Dispatch(Action action)
        {
            lock (queue)
            {
                queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
            }
        }

        /// <summary>
        /// Runs, in order, the actions queued before the current frame. Called once a frame on the main thread.
        /// </summary>
        internal void RunPending()
        {
            List<Action> due = new List<Action>();
            lock (queue)
            {
                int count = 0;
                while (count < queue.Count && queue[count].Key < Time.frameCount)
                {
                    due.Add(queue[count].Value);
                    count++;
                }
                queue.RemoveRange(0, count);
            }
            foreach (Action action in due)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Error("Exception in a dispatched action", e);
                }
            }
        }
    }
}
