/*
 * Display data for one grid cell: Thumbnail, Label and Id are read through from Node, so Node must
 * be set before they are used. Copy makes a shallow copy that shares the same Node.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuItem : INode
    {
        public Node Node { get; set; }

        public Sprite Icon { get; set; }

        public Color BackgroundColor { get; set; }

        public bool IsFolder { get; set; }

        public string Thumbnail { get { return this.Node.Thumbnail; } }

        public string Label { get { return this.Node.Label; } }

        public string Id { get { return this.Node.Id; } }

        public GridMenuItem Copy()
        {
            return new GridMenuItem()
            {
                Node = this.Node,
                Icon = this.Icon,
                BackgroundColor = this.BackgroundColor,
                IsFolder = this.IsFolder
            };
        }
    }
}
