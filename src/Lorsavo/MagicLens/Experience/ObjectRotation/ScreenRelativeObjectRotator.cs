using UnityEngine;

namespace Lorsavo.MagicLens.Experience.ObjectRotation
{
    /// <summary>
    /// Rotates its object about axes fixed to the viewer (the camera): left/right about the viewer's
    /// <see cref="axisUp"/>, up/down about its <see cref="axisRight"/>, so a drag turns the object as seen on the
    /// screen. By default the axes follow the viewer at every rotation; after <see cref="DisableOwnAxisHandling"/>
    /// they stay as the last <see cref="SetRotationAxis"/> took them.
    /// </summary>
    public class ScreenRelativeObjectRotator : MonoBehaviour
    {
        public Vector3 axisUp = Vector3.up;

        public Vector3 axisRight = Vector3.right;

        [SerializeField]
        private Camera viewer;

        private bool ownAxisHandling = true;
        private Quaternion viewerRotation = Quaternion.identity;
        private Quaternion startRotation = Quaternion.identity;

        /// <summary>
        /// The object's local rotation.
        /// </summary>
        public Quaternion RotationCurrentLocal
        {
            get { return transform.localRotation; }
            set { transform.localRotation = value; }
        }

        /// <summary>
        /// Stops taking the axes from the viewer at every rotation; they stay as SetRotationAxis takes them.
        /// </summary>
        public void DisableOwnAxisHandling()
        {
            ownAxisHandling = false;
        }

        /// <summary>
        /// Takes the rotation axes from the viewer as it is now.
        /// </summary>
        public void SetRotationAxis()
        {
            viewerRotation = CurrentViewerRotation();
        }

        /// <summary>
        /// Undoes every rotation: back to the local rotation the object started with.
        /// </summary>
        public void ResetManualRotation()
        {
            transform.localRotation = startRotation;
        }

        /// <summary>
        /// Rotates by euler.x degrees left/right and euler.y degrees up/down, as seen by the viewer.
        /// </summary>
        public void Rotate(Vector2 euler)
        {
            if (ownAxisHandling)
            {
                SetRotationAxis();
            }
            Matrix4x4 viewer2World = GetViewerSystem2WorldMatrix();
            Quaternion delta = Quaternion.AngleAxis(euler.x, viewer2World.MultiplyVector(axisUp))
                * Quaternion.AngleAxis(-euler.y, viewer2World.MultiplyVector(axisRight));
            transform.rotation = delta * transform.rotation;
        }

        /// <summary>
        /// Turns the object by the given share of how far the viewer turned since the axes were taken, so it
        /// keeps facing the viewer as it did then.
        /// </summary>
        public void DoCorrect(float amount)
        {
            Quaternion viewerTurn = CurrentViewerRotation() * Quaternion.Inverse(viewerRotation);
            transform.rotation = Quaternion.Slerp(Quaternion.identity, viewerTurn, amount) * transform.rotation;
        }

        /// <summary>
        /// The rotation from the viewer's axes (as taken) to world axes.
        /// </summary>
        public Matrix4x4 GetViewerSystem2WorldMatrix()
        {
            return Matrix4x4.TRS(Vector3.zero, viewerRotation, Vector3.one);
        }

        private void Awake()
        {
            startRotation = transform.localRotation;
            SetRotationAxis();
        }

        private Quaternion CurrentViewerRotation()
        {
            Camera cam = viewer != null ? viewer : Camera.main;
            return cam != null ? cam.transform.rotation : Quaternion.identity;
        }
    }
}
