/*
 * Computes positions for a row of child nodes placed at Distance along Direction from a parent
 * point, spread by Spacing and turned by AlignmentRotation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreePlaneLayout
    {
        public Vector3 Direction { get; set; }
        public float Distance { get; set; }
        public Vector3 Spacing { get; set; }
        public Quaternion AlignmentRotation { get; set; }

        public TreePlaneLayout()
        {
            Direction = Vector3.down;
            Distance = 1;
            Spacing = new Vector3(1, 0, 0);
            AlignmentRotation = Quaternion.identity;
        }

        public List<Vector3> ComputeNodePositions(Vector3 startPosition, int nodeCount)
        {
            var points = new List<Vector3>(nodeCount);
            var startPoint = startPosition + Direction * Distance;

            // A single node sits at startPoint; a count of 0 skips the loop and returns an empty
            // list.
            if (nodeCount == 1)
            {
                points.Add(startPoint);
                return points;
            }

            // compute all node positions
            var offset = Spacing * -.5f;
            // Centres the row so x runs from −Spacing.x·(n−1)/2 in steps of Spacing.x. Y and z
            // start at minus half their spacing, so odd indices shift by the full amount. Example:
            // n = 3 and Spacing (1,0.4,0) give (−1,−0.2,0), (0,0.2,0), (1,−0.2,0).
            offset.x *= nodeCount - 1;

            for (int i = 0; i < nodeCount; i++)
            {
                var point = offset;
                point.x += i * Spacing.x;
                point.y += (i % 2) * Spacing.y;
                point.z += (i % 2) * Spacing.z;

                point = startPoint + (AlignmentRotation * point);
                points.Add(point);
            }

            return points;
        }
    }
}
