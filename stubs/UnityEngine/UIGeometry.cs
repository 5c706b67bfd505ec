// Stand-in for the Unity engine: screen points of UI and 3D objects (no Unity counterpart), through the camera that
// shows them.
namespace UnityEngine
{
    internal static class UIGeometry
    {
        /// <summary>The camera of the object's root canvas: none for an overlay canvas (or a camera canvas
        /// without camera), the canvas camera or else the main camera for a world-space one.</summary>
        internal static Camera CanvasCamera(Transform transform)
        {
            Canvas canvas = transform.GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                return null;
            }
            canvas = canvas.rootCanvas;
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay || (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera == null))
            {
                return null;
            }
            return canvas.worldCamera != null ? canvas.worldCamera : Camera.main;
        }

        /// <summary>The highest-depth enabled camera whose culling mask holds the object's layer, or null.</summary>
        internal static Camera SeeingCamera(GameObject gameObject)
        {
            Camera seeing = null;
            foreach (Camera camera in Camera.allCameras)
            {
                if ((camera.cullingMask & (1 << gameObject.layer)) != 0 && (seeing == null || camera.depth > seeing.depth))
                {
                    seeing = camera;
                }
            }
            return seeing;
        }

        internal static Vector2 WorldToScreen(Transform reference, Vector3 worldPosition)
        {
            return RectTransformUtility.WorldToScreenPoint(CanvasCamera(reference), worldPosition);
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
