using UnityEngine;

namespace Lorsavo.MagicLens.Experience
{
    /// <summary>
    /// Brown's double exponential smoothing of a stream of points: follows a steady movement without lag and
    /// damps jitter the more, the smaller alpha (0..1, 1 = no smoothing).
    /// </summary>
    public class DoubleExponentialV3
    {
        private readonly float alpha;
        private Vector2 single;
        private Vector2 twice;
        private int count;

        public DoubleExponentialV3(float alpha)
        {
            this.alpha = Mathf.Clamp01(alpha);
        }

        public void AddValue(Vector2 value)
        {
            if (count == 0)
            {
                single = value;
                twice = value;
            }
            else
            {
                single = alpha * value + (1f - alpha) * single;
                twice = alpha * single + (1f - alpha) * twice;
            }
            count++;
        }

        /// <summary>
        /// A smoothed value exists once two values were added.
        /// </summary>
        public bool HasPrediction()
        {
            return count >= 2;
        }

        /// <summary>
        /// The smoothed estimate of the last value added.
        /// </summary>
        public Vector2 GetPredictedValue()
        {
            return 2f * single - twice;
        }
    }
}
