using UnityEngine;

namespace Lorsavo.MagicLens.Experience.ScreenSpaceZooming
{
    /// <summary>
    /// Zooms into what a camera shows, in screen space: a scale and the centre of the zoomed view, both in
    /// normalized device coordinates (-1..1, 0 is the middle of the screen). The result is a matrix to put in
    /// front of the camera's projection matrix. Zoom and Move keep the view inside the screen; Scale and Center
    /// set the values as given.
    /// </summary>
    public class ScreenSpaceZoom : MonoBehaviour
    {
        [SerializeField]
        private float maxScale = 4f;

        private float scale = 1f;
        private Vector2 center = Vector2.zero;

        public float Scale
        {
            get { return scale; }
            set { scale = value; }
        }

        public Vector2 Center
        {
            get { return center; }
            set { center = value; }
        }

        /// <summary>
        /// Moves the view along with a drag of normalizedDelta (screen fractions).
        /// </summary>
        public void Move(Vector2 normalizedDelta)
        {
            center -= normalizedDelta * 2f / scale;
            ClampCenter();
        }

        /// <summary>
        /// Scales by factor, keeping what is under screenCenter (pixels) in place.
        /// </summary>
        public void Zoom(float factor, Vector2 screenCenter)
        {
            Vector2 pivot = new Vector2(screenCenter.x / Screen.width * 2f - 1f, screenCenter.y / Screen.height * 2f - 1f);
            Vector2 pivotContent = center + pivot / scale;

            scale = Mathf.Clamp(scale * factor, 1f, maxScale);
            center = pivotContent - pivot / scale;
            ClampCenter();
        }

        /// <summary>
        /// The clip-space transform of the zoom: a point p of the unzoomed view shows at (p - Center) * Scale.
        /// </summary>
        public Matrix4x4 GetProjectionMatrix()
        {
            return Matrix4x4.TRS(new Vector3(-center.x * scale, -center.y * scale, 0f), Quaternion.identity, new Vector3(scale, scale, 1f));
        }

        private void ClampCenter()
        {
            float limit = 1f - 1f / scale;
            center = new Vector2(Mathf.Clamp(center.x, -limit, limit), Mathf.Clamp(center.y, -limit, limit));
        }
    }
}
