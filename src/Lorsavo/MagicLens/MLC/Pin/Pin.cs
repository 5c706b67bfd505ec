/*
 * Plain data for one pin: Position is read according to Space (viewport, world, or local to
 * Transform), alongside Scale, Color and an attached Model.
 */
using Lorsavo.MagicLens.MLC.Parameters;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Pin
{
    public class Pin
    {
        public enum PositionSpace
        {
            ViewSpace,
            WorldSpace,
            ObjectSpace
        }

        public
        Pin()
        {
        }

        public
        Vector3 Position { get; set; }

        public
        float Scale { get; set; }

        public
        PositionSpace Space { get; set; }

        public
        Color Color { get; set; }

        public
        Model Model { get; set; }

        public
        Transform Transform { get; set; }
    }
}
