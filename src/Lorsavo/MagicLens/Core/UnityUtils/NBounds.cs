using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// Bounds that may be empty: the bounds of nothing until a first box is added.
    /// </summary>
    public struct NBounds
    {
        private Bounds bounds;
        private bool hasBounds;

        public bool IsEmpty
        {
            get { return !hasBounds; }
        }

        public Bounds Bounds
        {
            get { return bounds; }
        }

        public Vector3 center
        {
            get { return bounds.center; }
        }

        public void Encapsulate(Bounds other)
        {
            if (hasBounds)
            {
                bounds.Encapsulate(other);
            }
            else
            {
                bounds = other;
                hasBounds = true;
            }
        }

        /// <summary>
        /// The eight corners of the box.
        /// </summary>
        public Vector3[] GetPoints()
        {
            Vector3 min = bounds.min;
            Vector3 max = bounds.max;
            Vector3[] points = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                points[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
            }
            return points;
        }
    }
}
