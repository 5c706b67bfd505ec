/*
 * Logs a message whenever the referenced GameObjectFactory raises its instantiation-finished
 * event.
 */
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.GameObjectFactory;
using UnityEngine;

namespace Lorsavo.MagicLens.Project {

    public class GameObjectFactoryFinishedTest : MonoBehaviourWithLogger {
        [SerializeField] private GameObjectFactory gameObjectFactory;

        /// <summary>
        /// Runs in the editor when inspector values change, so a missing factory reference is
        /// reported before play.
        /// </summary>
        private void OnValidate() {
            if (gameObjectFactory == null) {
                Log.Error("Can not find reference to 'gameObjectFactory'");
            }
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisable keeps exactly one handler attached while
        /// the component is enabled.
        /// </summary>
        private void OnEnable() {
            gameObjectFactory.InstantiationFinishedEvent += HandleInstantiationFinished;
        }

        private void OnDisable() {
            gameObjectFactory.InstantiationFinishedEvent -= HandleInstantiationFinished;
        }

        private void HandleInstantiationFinished(object sender, System.EventArgs e) {
            Log.Info("GameObjectFactory - instantation finished");
        }
    }
}
