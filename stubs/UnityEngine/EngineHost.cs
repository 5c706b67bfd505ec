// Stand-in for the Unity engine: the host-facing side of the headless engine (no Unity counterpart). The host
// program and tests drive the player loop here; other parts of the stand-in hook into the frame through the
// events below and add members to this partial class in their own files.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        private static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();
        private static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
        private static double scaledClock;
        private static double unscaledClock;

        /// <summary>Unscaled length of one frame step in seconds (default 1/60).</summary>
        public static float FrameDuration { get; set; } = 1f / 60f;

        /// <summary>Start of a frame: the clock has advanced, no script has run yet.</summary>
        public static event Action FrameStarted;

        /// <summary>After the pending Start calls, before Update (input and event processing).</summary>
        public static event Action BeforeUpdate;

        /// <summary>After Update and the coroutines it resumes, before LateUpdate (animations).</summary>
        public static event Action AfterUpdate;

        /// <summary>After LateUpdate, before the end-of-frame coroutines (rendering).</summary>
        public static event Action AfterLateUpdate;

        /// <summary>After the end-of-frame coroutines, before the deferred Destroys.</summary>
        public static event Action FrameEnded;

        /// <summary>During Reset, after every object is destroyed: parts reset their own static state.</summary>
        public static event Action Resetting;

        /// <summary>Root objects of the scene in creation (sibling) order.</summary>
        public static IReadOnlyList<GameObject> RootObjects
        {
            get { return roots.ToArray(); }
        }

        #region Player loop

        /// <summary>Destroys every object (OnDisable/OnDestroy sent), stops coroutines, forgets registered
        /// resources and resets the clock (time 0, frame 0, timeScale 1, FrameDuration 1/60).</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                Call(root.DestroyNow);
            }
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                behaviour.destroyed = true;
            }
            roots.Clear();
            behaviours.Clear();
            Coroutine.running.Clear();
            pendingDestroys.Clear();
            Resources.registered.Clear();
            scaledClock = 0;
            unscaledClock = 0;
            FrameDuration = 1f / 60f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            SetClock(0f);
            ResetServices();
            Raise(Resetting);
        }

        /// <summary>One frame: clock, Start of new scripts, Update, coroutines, LateUpdate, end-of-frame
        /// coroutines, deferred Destroys.</summary>
        public static void Step()
        {
            Time.frameCount++;
            unscaledClock += FrameDuration;
            scaledClock += FrameDuration * Time.timeScale;
            SetClock(FrameDuration);
            BeginFrameInput();
            Raise(FrameStarted);
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    Call(behaviour.EngineStart);
                }
            }
            Raise(BeforeUpdate);
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Call(behaviour.EngineUpdate);
                }
            }
            Coroutine.ResumeWaiting(false);
            Raise(AfterUpdate);
            foreach (Behaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started && behaviour.isActiveAndEnabled)
                {
                    Call(behaviour.EngineLateUpdate);
                }
            }
            Raise(AfterLateUpdate);
            GUI.CallOnGUI();
            Coroutine.ResumeWaiting(true);
            Raise(FrameEnded);
            ProcessDestroys();
        }

        /// <summary>Adds a behaviour to the player loop's list, which stays in the scripts' DefaultExecutionOrder
        /// (lowest first), else in the order they were added.</summary>
        internal static void AddBehaviour(Behaviour behaviour)
        {
            int order = ExecutionOrder(behaviour.GetType());
            behaviours.Insert(behaviours.FindLastIndex(added => ExecutionOrder(added.GetType()) <= order) + 1, behaviour);
        }

        private static int ExecutionOrder(Type type)
        {
            int order;
            if (!executionOrders.TryGetValue(type, out order))
            {
                DefaultExecutionOrder attribute = (DefaultExecutionOrder)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrder));
                order = executionOrders[type] = attribute != null ? attribute.order : 0;
            }
            return order;
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Step();
            }
        }

        /// <summary>Steps until the condition holds (checked before each frame), at most maxFrames frames;
        /// returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                Step();
            }
            return condition();
        }

        /// <summary>Steps until the unscaled clock has advanced by the given seconds.</summary>
        public static void RunFor(float seconds)
        {
            double end = unscaledClock + seconds - FrameDuration * 0.001;
            while (unscaledClock < end)
            {
                Step();
            }
        }

        private static void SetClock(float unscaledDelta)
        {
            Time.unscaledDeltaTime = unscaledDelta;
            Time.deltaTime = unscaledDelta * Time.timeScale;
            Time.time = (float)scaledClock;
            Time.unscaledTime = (float)unscaledClock;
            Time.realtimeSinceStartup = (float)unscaledClock;
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroys()
        {
            for (int i = 0; i < pendingDestroys.Count;)
            {
                KeyValuePair<Object, float> pending = pendingDestroys[i];
                if (pending.Value <= Time.time)
                {
                    pendingDestroys.RemoveAt(i);
                    Call(pending.Key.DestroyNow);
                }
                else
                {
                    i++;
                }
            }
        }

        private static void Raise(Action hook)
        {
            if (hook != null)
            {
                foreach (Action handler in hook.GetInvocationList())
                {
                    Call(handler);
                }
            }
        }

        /// <summary>Runs engine or script code; an exception is logged as Unity logs it and the loop goes on.</summary>
        internal static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                LogException(e);
            }
        }

        internal static void LogException(Exception e)
        {
            Debug.LogError(e);
        }

        #endregion

        #region Objects

        /// <summary>Registers an object for Resources.Load under a path (without extension, as in Unity).</summary>
        public static void AddResource(string path, Object asset)
        {
            Resources.registered[path] = asset;
        }

        /// <summary>Every GameObject of the scene, depth first from the roots.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            Stack<Transform> stack = new Stack<Transform>();
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                stack.Push(roots[i].transform);
            }
            while (stack.Count > 0)
            {
                Transform current = stack.Pop();
                yield return current.gameObject;
                for (int i = current.children.Count - 1; i >= 0; i--)
                {
                    stack.Push(current.children[i]);
                }
            }
        }

        /// <summary>GameObjects and components of a type on objects active in the scene (FindObjectOfType).</summary>
        internal static IEnumerable<Object> FindLive(Type type)
        {
            foreach (GameObject gameObject in new List<GameObject>(SceneObjects()))
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(gameObject))
                {
                    yield return gameObject;
                }
                foreach (Component component in gameObject.components.ToArray())
                {
                    if (type.IsInstanceOfType(component))
                    {
                        yield return component;
                    }
                }
            }
        }

        #endregion
    }
}
