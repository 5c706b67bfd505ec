/*
 * Builds a slideshow page under a parent at a given size, destroys it, and sets its completion and
 * loading-animation state.
 */
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    public interface ISlideshowPageBuilder
    {
        void CreatePage(Transform parent, Vector2 pageSize, GameObject pageIncompleteTemplate);

        Transform GetChildTransform(Transform parent);

        void DestroyPage(Transform parent);

        void SetPageComplete(bool complete);

        void EnableLoadingAnimation(bool isEnable);
    }
}
