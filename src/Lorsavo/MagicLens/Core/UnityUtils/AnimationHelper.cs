using System;
using System.Reflection;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// Moves a value from a start to an end value over time and passes it, every frame, to the method of the given
    /// name on the scripts of a game object (as SendMessage does). It lives as a component on that object and
    /// removes itself when done.
    /// </summary>
    public class AnimationHelper : MonoBehaviour
    {
        #region Fields

        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private string methodName;
        private float from;
        private float to;
        private float duration;
        private float delay;
        private float elapsed;
        private bool stopped;
        private Action handlerFinished;

        #endregion

        #region Create and Stop

        /// <summary>
        /// Animates from <paramref name="from"/> to <paramref name="to"/> in the given seconds;
        /// null when there is nothing to animate.
        /// </summary>
        public static AnimationHelper CreateTimed(GameObject target, float from, float to, float seconds, string methodName)
        {
            if (from == to)
            {
                return null;
            }
            AnimationHelper helper = target.AddComponent<AnimationHelper>();
            helper.from = from;
            helper.to = to;
            helper.duration = seconds;
            helper.methodName = methodName;
            return helper;
        }

        /// <summary>
        /// Animates from <paramref name="from"/> to <paramref name="to"/> at the given change per second;
        /// null when there is nothing to animate.
        /// </summary>
        public static AnimationHelper CreateVel(GameObject target, float from, float to, float velocity, string methodName)
        {
            return CreateTimed(target, from, to, Mathf.Abs(to - from) / velocity, methodName);
        }

        /// <summary>
        /// Stops the animations on the object that drive the given method, or all of them when it is null.
        /// Their finished handlers are not called.
        /// </summary>
        public static void Stop(GameObject target, string methodName = null)
        {
            foreach (AnimationHelper helper in target.GetComponents<AnimationHelper>())
            {
                if (!helper.stopped && (methodName == null || helper.methodName == methodName))
                {
                    helper.Finish();
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Waits the given seconds before the value starts to move.
        /// </summary>
        public void SetDelay(float seconds)
        {
            delay = seconds;
        }

        /// <summary>
        /// Called once the end value has been passed on.
        /// </summary>
        public void SetHandlerFinished(Action handler)
        {
            handlerFinished = handler;
        }

        #endregion

        #region Private Methods

        private void Update()
        {
            if (stopped)
            {
                return;
            }
            elapsed += Time.deltaTime;
            if (elapsed < delay)
            {
                return;
            }
            float t = duration > 0f ? Mathf.Clamp01((elapsed - delay) / duration) : 1f;
            Send(Mathf.Lerp(from, to, t));
            if (t >= 1f)
            {
                Finish();
                if (handlerFinished != null)
                {
                    handlerFinished();
                }
            }
        }

        private void Send(float value)
        {
            foreach (MonoBehaviour script in GetComponents<MonoBehaviour>())
            {
                for (Type type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    MethodInfo method = type.GetMethod(methodName, AnyInstance | BindingFlags.DeclaredOnly, null, new[] { typeof(float) }, null);
                    if (method != null)
                    {
                        method.Invoke(script, new object[] { value });
                        break;
                    }
                }
            }
        }

        private void Finish()
        {
            stopped = true;
            Destroy(this);
        }

        #endregion
    }
}
