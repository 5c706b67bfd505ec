/*
 * Lets plain classes hook into the frame loop through a behaviour that Create places on a new
 * child of an owner behaviour. Coroutines start and stop on the owner, and CreateChild parents new
 * objects to the owner, so the provider's own object only hosts the per-frame messages. Each
 * Update first runs the dispatcher's pending work, then raises ScreenChangedEvent if the screen
 * size or orientation differs from the last recorded values, then raises UpdateEvent. Pause and
 * quit messages are passed on as events.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// Gives plain classes the engine's frame loop: it lives as a behaviour on a child of the behaviour it is
    /// created for and runs coroutines on that behaviour.
    /// </summary>
    public class UnityProvider : MonoBehaviour, IUnityProvider
    {
        #region Fields

        /// <summary>
        /// Create sets this right after AddComponent, so it is still null while Awake runs; Awake
        /// does not use it.
        /// </summary>
        private MonoBehaviour owner;
        private readonly Dispatcher dispatcher = new Dispatcher();
        private int screenWidth;
        private int screenHeight;
        private ScreenOrientation screenOrientation;

        #endregion

        #region Events

        public event Action UpdateEvent;

        public event EventHandler<ScreenEventArgs> ScreenChangedEvent;

        public event EventHandler<ApplicationPauseEventArgs> ApplicationPauseEvent;

        public event EventHandler ApplicationQuitEvent;

        #endregion

        #region Create

        public static IUnityProvider Create(MonoBehaviour owner)
        {
            GameObject child = new GameObject("UnityProvider");
            // Passing false gives the child its default local position, rotation and scale under
            // the owner instead of keeping its world pose.
            child.transform.SetParent(owner.transform, false);
            UnityProvider provider = child.AddComponent<UnityProvider>();
            provider.owner = owner;
            return provider;
        }

        #endregion

        #region IUnityProvider

        public Dispatcher Dispatcher
        {
            get { return dispatcher; }
        }

        /// <summary>
        /// The implementation is explicit so that calls through the interface reach the owner,
        /// while StartCoroutine called on the provider itself still uses MonoBehaviour's own.
        /// </summary>
        Coroutine IUnityProvider.StartCoroutine(IEnumerator routine)
        {
            return owner.StartCoroutine(routine);
        }

        void IUnityProvider.StopCoroutine(Coroutine routine)
        {
            owner.StopCoroutine(routine);
        }

        public GameObject CreateChild(string name)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(owner.transform, false);
            return child;
        }

        #endregion

        #region Unity Messages

        private void Awake()
        {
            // Because the screen is recorded here, the first Update raises no ScreenChangedEvent
            // for the starting size.
            screenWidth = Screen.width;
            screenHeight = Screen.height;
            screenOrientation = Screen.orientation;
        }

        private void Update()
        {
            dispatcher.RunPending();

            if (Screen.width != screenWidth || Screen.height != screenHeight || Screen.orientation != screenOrientation)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;
                screenOrientation = Screen.orientation;
                // Copying the delegate keeps the null check and the call on the same handler list,
                // even if a subscriber removes itself in between.
                EventHandler<ScreenEventArgs> screenHandler = ScreenChangedEvent;
                if (screenHandler != null)
                {
                    screenHandler(this, new ScreenEventArgs(screenOrientation, new Vector2(screenWidth, screenHeight)));
                }
            }

            Action updateHandler = UpdateEvent;
            if (updateHandler != null)
            {
                updateHandler();
            }
        }

        private void OnApplicationPause(bool isPaused)
        {
            EventHandler<ApplicationPauseEventArgs> handler = ApplicationPauseEvent;
            if (handler != null)
            {
                handler(this, new ApplicationPauseEventArgs(isPaused));
            }
        }

        private void OnApplicationQuit()
        {
            EventHandler handler = ApplicationQuitEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
