using System;

namespace Lorsavo.MagicLens.Experience.Scene
{
    /// <summary>
    /// A module the MatchMaker found for a checker.
    /// </summary>
    public class MatchMakerArgs : EventArgs
    {
        public MatchMakerArgs(object module)
        {
            Object = module;
        }

        public object Object { get; private set; }
    }
}
