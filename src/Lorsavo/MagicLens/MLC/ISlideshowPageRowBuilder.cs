/*
 * Creates and destroys one slideshow row under a parent transform.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowPageRowBuilder
    {
        void CreateRow(Transform parent);

        Transform GetChildTransform(Transform parent);

        void DestroyRow(Transform parent);
    }
}
