/*
 * Carries the scene that was active before a change and the one active after it, both fixed at
 * construction.
 */
using System;

namespace Lorsavo.MagicLens.MLC
{
    public class SceneChangedEventArgs : EventArgs
    {
        public SceneChangedEventArgs(Scene previousScene, Scene activeScene)
        {
            this.PreviousScene = previousScene;
            this.ActiveScene = activeScene;
        }

        public Scene PreviousScene { get; private set; }

        public Scene ActiveScene { get; private set; }
    }
}
