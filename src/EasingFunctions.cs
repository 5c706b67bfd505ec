/*
 * Maps an animation factor t to an eased factor with cubic curves; Ease is an extension method
 * that picks the curve from EasingType, and Linear, like any value without a case, returns t
 * unchanged.
 */
using UnityEngine;

/// <summary>
/// Easing curves for animation factors in 0..1.
/// </summary>
public static class EasingFunctions
{
    public enum EasingType
    {
        Linear,
        CubicIn,
        CubicOut,
        CubicInOut
    }

    public static float CubicIn(float t)
    {
        return t * t * t;
    }

    public static float CubicOut(float t)
    {
        float f = t - 1f;
        return f * f * f + 1f;
    }

    /// <summary>
    /// The two halves meet at t = 0.5 (both give 0.5); t = 0.75 gives f = -0.5 and 0.5 * -0.125 + 1
    /// = 0.9375.
    /// </summary>
    public static float CubicInOut(float t)
    {
        if (t < 0.5f)
        {
            return 4f * t * t * t;
        }
        float f = 2f * t - 2f;
        return 0.5f * f * f * f + 1f;
    }

    /// <summary>
    /// The factor eased by the given curve.
    /// </summary>
    public static float Ease(this float t, EasingType type)
    {
        switch (type)
        {
            case EasingType.CubicIn:
                return CubicIn(t);
            case EasingType.CubicOut:
                return CubicOut(t);
            case EasingType.CubicInOut:
                return CubicInOut(t);
            default:
                return t;
        }
    }
}
