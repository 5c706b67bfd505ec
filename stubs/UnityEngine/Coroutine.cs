// Stand-in for the Unity engine (UnityEngine.Coroutine): a running coroutine, stepped by the player loop.
// Yielding null or anything unknown waits one frame; WaitForSeconds waits scaled time; WaitForEndOfFrame
// resumes at the end of the frame; an AsyncOperation until isDone; a Coroutine or a nested IEnumerator
// (CustomYieldInstruction included) until it has finished, resuming at once when it finishes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        private static int currentPass;

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly List<Coroutine> waiters = new List<Coroutine>();
        private Coroutine nested;
        private object waitingOn;
        private int yieldFrame;
        private int yieldPass;
        private float resumeTime;
        private bool finished;

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(owner, routine);
            running.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        /// <summary>Resumes every coroutine whose wait is over: after Update (endOfFrame false) or at the end of
        /// the frame. Each coroutine is stepped at most once per pass.</summary>
        internal static void ResumeWaiting(bool endOfFrame)
        {
            currentPass++;
            foreach (Coroutine coroutine in running.ToArray())
            {
                if (!coroutine.finished && coroutine.IsReady(endOfFrame))
                {
                    coroutine.Resume();
                }
            }
        }

        private bool IsReady(bool endOfFrame)
        {
            if (waitingOn is Coroutine || yieldPass >= currentPass)
            {
                return false;
            }
            if (waitingOn is WaitForEndOfFrame)
            {
                return endOfFrame;
            }
            if (endOfFrame || yieldFrame >= Time.frameCount)
            {
                return false;
            }
            if (waitingOn is WaitForSeconds)
            {
                return Time.time >= resumeTime;
            }
            AsyncOperation operation = waitingOn as AsyncOperation;
            return operation == null || operation.isDone;
        }

        private void Resume()
        {
            while (!finished)
            {
                waitingOn = null;
                nested = null;
                bool more;
                try
                {
                    more = routine.MoveNext();
                }
                catch (Exception e)
                {
                    EngineHost.LogException(e);
                    Finish();
                    return;
                }
                if (finished)
                {
                    return;
                }
                if (!more)
                {
                    Finish();
                    return;
                }
                object current = routine.Current;
                Coroutine awaited = current as Coroutine;
                if (current is IEnumerator)
                {
                    awaited = nested = Start(owner, (IEnumerator)current);
                }
                if (awaited != null)
                {
                    if (awaited.finished)
                    {
                        continue;
                    }
                    awaited.waiters.Add(this);
                }
                waitingOn = awaited ?? current;
                yieldFrame = Time.frameCount;
                yieldPass = currentPass;
                if (current is WaitForSeconds)
                {
                    resumeTime = Time.time + ((WaitForSeconds)current).seconds;
                }
                return;
            }
        }

        private void Finish()
        {
            finished = true;
            running.Remove(this);
            foreach (Coroutine waiter in waiters.ToArray())
            {
                if (!waiter.finished && waiter.waitingOn == this)
                {
                    waiter.Resume();
                }
            }
        }

        /// <summary>Stops this coroutine and the nested one it waits for; coroutines waiting on it stay waiting.</summary>
        internal void Stop()
        {
            finished = true;
            running.Remove(this);
            if (nested != null)
            {
                nested.Stop();
            }
        }
    }
}
