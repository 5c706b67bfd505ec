// Stand-in for the Unity engine: screen <-> world points for UI objects (no Unity counterpart). Root canvases are
// placed so that world units are screen pixels.
namespace UnityEngine
{
    internal static class UIGeometry
    {
        internal static Vector3 ScreenToWorld(Transform reference, Vector2 screenPosition)
        {
            return new Vector3(screenPosition.x, screenPosition.y, reference.position.z);
        }

        internal static Vector2 WorldToScreen(Transform reference, Vector3 worldPosition)
        {
            return new Vector2(worldPosition.x, worldPosition.y);
        }

        /// <summary>The screen point at the centre of a UI object's rectangle.</summary>
        internal static Vector2 ScreenCenter(RectTransform rect)
        {
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return WorldToScreen(rect, (corners[0] + corners[2]) / 2f);
        }
    }
}
