/*
 * Carries the level being left and the level being entered when the tree changes level.
 */
using System;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeLevelChangeEventArgs : EventArgs
    {
        public TreeLevelBehaviour PreviousTreeLevel { get; set; }
        public TreeLevelBehaviour NextTreeLevel { get; set; }
    }
}
