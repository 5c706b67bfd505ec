// Stand-in for the Unity engine (UnityEngine.RectTransformUtility): screen <-> world points for UI rectangles, with
// the canvas camera (null for an overlay canvas, whose world units are screen pixels).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }

        /// <summary>Where the screen point's ray meets the rectangle's plane, in the rectangle's local space.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Ray ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            Vector3 normal = rect.rotation * Vector3.back;
            float facing = Vector3.Dot(normal, ray.direction);
            if (facing == 0f)
            {
                localPoint = Vector2.zero;
                return false;
            }
            float distance = Vector3.Dot(normal, rect.position - ray.origin) / facing;
            localPoint = rect.InverseTransformPoint(ray.origin + ray.direction * distance);
            return true;
        }
    }
}
