/*
 * Creates, updates and destroys one slideshow item under a parent transform.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowPageItemBuilder
    {
        void CreateItem(Transform parent);

        Transform GetChildTransform(Transform parent);

        void UpdateItem();

        void DestroyItem(Transform parent);
    }
}
