using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Experience
{
    /// <summary>
    /// Catmull-Rom splines through point lists: the points stay, and a number of points is inserted between each
    /// two neighbours. The ends are continued by mirrored points.
    /// </summary>
    public static class Interpolation
    {
        /// <summary>
        /// How the spline's knots are spaced: evenly, by the root of the distance, or by the distance.
        /// </summary>
        public enum CatmullRomType
        {
            uniform,
            centripetal,
            chordal
        }

        public static List<Vector2> InterpolateCatmullRom(List<Vector2> points, int pointsBetween)
        {
            return InterpolateCatmullParameterized(points, pointsBetween, CatmullRomType.uniform);
        }

        public static List<Vector2> InterpolateCatmullParameterized(List<Vector2> points, int pointsBetween, CatmullRomType type)
        {
            if (points.Count < 2 || pointsBetween <= 0)
            {
                return new List<Vector2>(points);
            }

            float alpha = type == CatmullRomType.uniform ? 0f : type == CatmullRomType.centripetal ? 0.5f : 1f;
            int last = points.Count - 1;
            List<Vector2> result = new List<Vector2>(points.Count + last * pointsBetween);

            for (int i = 0; i < last; i++)
            {
                Vector2 p0 = i > 0 ? points[i - 1] : 2f * points[0] - points[1];
                Vector2 p1 = points[i];
                Vector2 p2 = points[i + 1];
                Vector2 p3 = i + 2 <= last ? points[i + 2] : 2f * points[last] - points[last - 1];

                result.Add(p1);
                for (int k = 1; k <= pointsBetween; k++)
                {
                    result.Add(CatmullRom(p0, p1, p2, p3, k / (pointsBetween + 1f), alpha));
                }
            }
            result.Add(points[last]);
            return result;
        }

        /// <summary>
        /// The point at fraction u (0..1) between p1 and p2 (Barry-Goldman pyramid).
        /// </summary>
        private static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float u, float alpha)
        {
            float t0 = 0f;
            float t1 = t0 + Knot(p0, p1, alpha);
            float t2 = t1 + Knot(p1, p2, alpha);
            float t3 = t2 + Knot(p2, p3, alpha);
            float t = Mathf.Lerp(t1, t2, u);

            Vector2 a1 = ((t1 - t) * p0 + (t - t0) * p1) / (t1 - t0);
            Vector2 a2 = ((t2 - t) * p1 + (t - t1) * p2) / (t2 - t1);
            Vector2 a3 = ((t3 - t) * p2 + (t - t2) * p3) / (t3 - t2);
            Vector2 b1 = ((t2 - t) * a1 + (t - t0) * a2) / (t2 - t0);
            Vector2 b2 = ((t3 - t) * a2 + (t - t1) * a3) / (t3 - t1);
            return ((t2 - t) * b1 + (t - t1) * b2) / (t2 - t1);
        }

        private static float Knot(Vector2 a, Vector2 b, float alpha)
        {
            return Mathf.Pow(Mathf.Max(Vector2.Distance(a, b), 1e-5f), alpha);
        }
    }
}
