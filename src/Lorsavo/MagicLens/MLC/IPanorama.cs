/*
 * Panorama geometry: height, radius, rotation and a horizontal range held as a two-component
 * vector.
 */
using Lorsavo.MagicLens.Core.Async;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public interface IPanorama
    {
        float Height { get; }

        float Radius { get; }

        float Rotation { get; }

        Vector2 HorizontalRange { get; }
    }
}
