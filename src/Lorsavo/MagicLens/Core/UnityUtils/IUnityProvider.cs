using System;
using System.Collections;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// The engine's frame loop, coroutines, screen and application state for classes that are not behaviours.
    /// </summary>
    public interface IUnityProvider
    {
        /// <summary>
        /// Raised once every frame.
        /// </summary>
        event Action UpdateEvent;

        /// <summary>
        /// Raised when the screen's size or orientation has changed.
        /// </summary>
        event EventHandler<ScreenEventArgs> ScreenChangedEvent;

        event EventHandler<ApplicationPauseEventArgs> ApplicationPauseEvent;

        event EventHandler ApplicationQuitEvent;

        /// <summary>
        /// Runs actions on the main thread.
        /// </summary>
        Dispatcher Dispatcher { get; }

        Coroutine StartCoroutine(IEnumerator routine);

        void StopCoroutine(Coroutine routine);

        /// <summary>
        /// Creates an empty game object with the given name in the scene.
        /// </summary>
        GameObject CreateChild(string name);
    }
}
