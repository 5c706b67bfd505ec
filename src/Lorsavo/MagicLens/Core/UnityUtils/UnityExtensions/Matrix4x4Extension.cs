using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions
{
    public static class Matrix4x4Extension
    {
        /// <summary>
        /// Interpolates every element linearly; t is clamped to [0, 1].
        /// </summary>
        public static Matrix4x4 Lerp(Matrix4x4 from, Matrix4x4 to, float t)
        {
            t = Mathf.Clamp01(t);
            Matrix4x4 result = new Matrix4x4();
            for (int i = 0; i < 16; i++)
            {
                result[i] = from[i] + (to[i] - from[i]) * t;
            }
            return result;
        }

        /// <summary>
        /// The vertical field of view in degrees of a perspective projection matrix.
        /// </summary>
        public static float ComputeFieldOfView(this Matrix4x4 projection)
        {
            return 2f * Mathf.Atan(1f / projection.m11) * Mathf.Rad2Deg;
        }
    }
}
