/*
 * Pans the tree camera sideways across a tree level in response to horizontal drags. Drags move a
 * target fraction between 0 and 1 along a line from a left to a right end point. Update eases the
 * camera toward that target each frame while keeping the view direction set by SetCameraPosition.
 * The end points are recomputed when the level or the screen changes, and each change recentres
 * the camera at 0.5.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;

using Lorsavo.MagicLens.Core.InputController;


using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class TreeCameraController : MonoBehaviourWithLogger, IDragGestureHandler
    {
        [SerializeField]
        Camera treeCamera;

        TreeLevelBehaviour treeLevel;

        public Vector3 CameraPosition{ get; private set; }

        public Vector3 CameraLookAt{ get; private set; }

        /// <summary>
        /// Fractions from leftPosition at 0 to rightPosition at 1; currentVelocity carries
        /// SmoothDamp's running speed between frames.
        /// </summary>
        float currentPosition;

        float currentVelocity;

        float targetPosition;

        Vector3 leftPosition;

        Vector3 rightPosition;

        [Inject]
        protected IUnityProvider unityProvider;

        Vector3 cameraViewDirection;

        public TreeCameraController ()
        {
            ResetCameraAnimation ();
        }

        public void SetCameraPosition (Vector3 position, Vector3 lookAt)
        {
            CameraPosition = position;
            CameraLookAt = lookAt;
            cameraViewDirection = lookAt - position;
            treeCamera.transform.localPosition = position;
            treeCamera.transform.LookAt (lookAt);

            ResetCameraAnimation ();
        }

        public void SetTreeLevel (TreeLevelBehaviour treeLevel)
        {
            this.treeLevel = treeLevel;
            ComputeCameraPositions ();

            ResetCameraAnimation ();
        }

        /// <summary>
        /// Maps 50 drag units to each world unit between the end points; for example, ends 4 apart
        /// give 200, so a drag of 50 moves the target by 0.25. A gap under 0.02 is floored at 1 so
        /// the division stays finite.
        /// </summary>
        public void OnDrag (DragEventData eventData)
        {
            float maxTravelDistance = Mathf.Max (1, Mathf.Abs( rightPosition.x - leftPosition.x) * 50);
            targetPosition = Mathf.Clamp01 (targetPosition + (eventData.LocalDelta.x / maxTravelDistance));
        }

        void ResetCameraAnimation ()
        {
            currentPosition = 0.5f;
            currentVelocity = 0;
            targetPosition = 0.5f;
        }

        /// <summary>
        /// Each end point lies far enough along the sideways axis (view direction crossed with up)
        /// for the outermost node, plus a 4-unit border, to fit within half the view width. For
        /// example, a first node 8 units off-centre with a 10-wide view gives 8+4-5 = 7. With fewer
        /// than two nodes both ends sit at lookAt, so there is no travel unless the view is
        /// narrower than 8.
        /// </summary>
        void ComputeCameraPositions ()
        {
            Vector3 viewPoint = treeLevel.CameraPosition;
            Vector3 lookAt = treeLevel.CameraLookAt;

            Vector3 viewDirection = (lookAt - viewPoint).normalized;
            Vector3 rightVec = Vector3.Cross (viewDirection, Vector3.up).normalized;

            Vector3 minPosition = lookAt;
            Vector3 maxPosition = lookAt;
            if (treeLevel.TreeNodes.Count > 1) {
                minPosition = treeLevel.TreeNodes [0].IconTransform.localPosition;
                maxPosition = treeLevel.TreeNodes [treeLevel.TreeNodes.Count - 1].IconTransform.localPosition;
            }

            float viewDistance = Vector3.Distance (lookAt, viewPoint);
            Vector2 viewSize = treeCamera.FrustumToWorldSize (viewDistance);

            Vector3 minDist = Vector3.Project (minPosition - lookAt, rightVec);
            Vector3 maxDist = Vector3.Project (maxPosition - lookAt, rightVec);

            float borderSize = 4;
            float minTravel = Mathf.Max (0, minDist.magnitude + borderSize - (viewSize.x * 0.5f));
            float maxTravel = Mathf.Max (0, maxDist.magnitude + borderSize - (viewSize.x * 0.5f));

            leftPosition = viewPoint - rightVec * minTravel;
            rightPosition = viewPoint + rightVec * maxTravel;
        }

        void Awake ()
        {
            // BuildUp injects unityProvider, which must happen before the subscription below.
            IoCContainer.Instance.BuildUp (this);
            unityProvider.ScreenChangedEvent += HandleScreenChanged;
        }

        void OnDestroy ()
        {
            unityProvider.ScreenChangedEvent -= HandleScreenChanged;
        }

        void Update ()
        {
            // Stops once the camera is within 0.001 of the target, so after a reset the camera
            // stays put until the next drag.
            if (Mathf.Abs (targetPosition - currentPosition) < 0.001f) {
                return;
            }


            // Eases toward the target with a 0.2 s smoothing time; only the position changes, and
            // the rotation from SetCameraPosition stays.
            currentPosition = Mathf.SmoothDamp (currentPosition, targetPosition, ref currentVelocity, 0.2f);
            CameraPosition = Vector3.Lerp (leftPosition, rightPosition, currentPosition);
            CameraLookAt = CameraPosition + cameraViewDirection;
            treeCamera.transform.localPosition = CameraPosition;
        }

        /// <summary>
        /// The frustum width depends on the screen, so the end points are rebuilt; nothing happens
        /// until a level has been set.
        /// </summary>
        void HandleScreenChanged (object sender, ScreenEventArgs e)
        {
            if (treeLevel == null) {
                return;
            }
            ComputeCameraPositions ();

            ResetCameraAnimation ();
        }
    }
}
