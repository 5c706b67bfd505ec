// Stand-in for the Unity engine (UnityEngine.MonoBehaviour): headless; script messages (Awake, OnEnable, Start,
// Update, LateUpdate, OnDisable, OnDestroy, ...) found by reflection on any access level, base classes included,
// and coroutines driven by the player loop (EngineHost).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();

        #region Messages

        internal override void EngineAwake()
        {
            SendEngineMessage("Awake");
        }

        internal override void EngineEnable()
        {
            SendEngineMessage("OnEnable");
        }

        internal override void EngineStart()
        {
            SendEngineMessage("Start");
        }

        internal override void EngineUpdate()
        {
            SendEngineMessage("Update");
        }

        internal override void EngineLateUpdate()
        {
            SendEngineMessage("LateUpdate");
        }

        internal override void EngineDisable()
        {
            SendEngineMessage("OnDisable");
        }

        internal override void EngineDeactivate()
        {
            base.EngineDeactivate();
            StopAllCoroutines();
        }

        internal override void EngineOnDestroy()
        {
            SendEngineMessage("OnDestroy");
        }

        /// <summary>Calls the script's method of that name (any access level, base classes included) if it has one;
        /// an exception is logged as Unity does; an IEnumerator result is started as a coroutine.
        /// Returns whether the script has the method.</summary>
        internal bool SendEngineMessage(string message, params object[] args)
        {
            MethodInfo method = FindMessage(GetType(), message, args.Length);
            if (method == null)
            {
                return false;
            }
            try
            {
                IEnumerator routine = method.Invoke(this, args) as IEnumerator;
                // Here an IEnumerator result from any message is started as a coroutine, Update
                // and LateUpdate included. Unity runs only some messages, such as Start, as
                // coroutines, and reports an error for an Update that returns IEnumerator.
                if (routine != null)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                EngineHost.LogException(e.InnerException);
            }
            return true;
        }

        private static MethodInfo FindMessage(Type type, string name, int parameterCount)
        {
            MethodInfo method;
            lock (messages)
            {
                if (messages.TryGetValue((type, name, parameterCount), out method))
                {
                    return method;
                }
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (candidate.Name == name && candidate.GetParameters().Length == parameterCount && !candidate.IsGenericMethodDefinition)
                        {
                            method = candidate;
                            break;
                        }
                    }
                }
                messages[(type, name, parameterCount)] = method;
                return method;
            }
        }

        #endregion

        #region Coroutines

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.IsLive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutine.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this)
            {
                routine.Stop();
            }
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine running in Coroutine.running.ToArray())
            {
                if (running.owner == this && running.routine == routine)
                {
                    running.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine running in Coroutine.running.ToArray())
            {
                if (running.owner == this)
                {
                    running.Stop();
                }
            }
        }

        #endregion
    }
}
