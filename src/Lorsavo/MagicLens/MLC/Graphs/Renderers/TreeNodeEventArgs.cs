/*
 * Identifies the tapped node and its level for NodeSelectedEvent handlers.
 */
using System;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeNodeEventArgs : EventArgs
    {
        public TreeNodeBehaviour TreeNode { get; internal set; }
        public TreeLevelBehaviour TreeLevel { get; internal set; }
    }
}
