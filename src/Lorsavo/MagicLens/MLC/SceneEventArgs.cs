/*
 * Carries the scene that an event refers to, set once in the constructor.
 */
using System;

namespace Lorsavo.MagicLens.MLC
{
    public class SceneEventArgs : EventArgs
    {
        public SceneEventArgs(Scene scene)
        {
            this.Scene = scene;
        }

        public Scene Scene { get; private set; }
    }
}
