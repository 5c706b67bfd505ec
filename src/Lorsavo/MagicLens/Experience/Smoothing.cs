using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Experience
{
    /// <summary>
    /// Smoothing of drawn point lists.
    /// </summary>
    public static class Smoothing
    {
        /// <summary>
        /// The points run through <see cref="DoubleExponentialV3"/>; the first point stays as it is.
        /// </summary>
        public static List<Vector2> SmoothDoubleExponential(IList<Vector2> points, float alpha)
        {
            List<Vector2> smoothed = new List<Vector2>(points.Count);
            DoubleExponentialV3 filter = new DoubleExponentialV3(alpha);
            foreach (Vector2 point in points)
            {
                filter.AddValue(point);
                smoothed.Add(filter.HasPrediction() ? filter.GetPredictedValue() : point);
            }
            return smoothed;
        }
    }
}
