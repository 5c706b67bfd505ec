/*
 * Places, sizes and turns a pin's game object each frame from its Pin model, and turns drag
 * gestures on it into PinDragEvent notifications. SetPin must run first: it stores the pin and
 * camera, moves the object onto the camera object's layer and runs Update once, and before that
 * Update does nothing. Update maps Position to a world position according to the pin's Space. It
 * then scales the object with its distance from the camera, so its size on screen stays roughly
 * constant, and faces it along the camera's view direction. Drag input arrives through
 * IDragGestureHandler, is divided by the pressing camera's pixel size and is forwarded with its
 * gesture state.
 */
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.MLC.Pin
{
    /// <summary>
    /// Pointer position divided by the camera's pixel size, so 0 to 1 across that camera, together
    /// with the gesture phase.
    /// </summary>
    public class PinDragEventArgs : System.EventArgs
    {
        private readonly Vector2 normalizedPosition;
        private readonly GestureState state;

        public PinDragEventArgs(Vector2 normalizedPosition, GestureState state)
        {
            this.normalizedPosition = normalizedPosition;
            this.state = state;
        }

        public Vector2 NormalizedPosition
        {
            get { return normalizedPosition; }
        }
        public GestureState State
        {
            get { return state; }
        }
    }

    public class PinBehaviour : MonoBehaviour, IDragGestureHandler, IPinBehaviour
    {
        public event EventHandler<PinDragEventArgs> PinDragEvent;

        private Pin pin;
        private Camera activeCamera;

        private Vector3 meshSize;

        /// <summary>
        /// Size factors for UpdateOrientationAndScale: maxSize applies at the near clip plane and
        /// minSize at the far one.
        /// </summary>
        [SerializeField] private float minSize;
        [SerializeField] private float maxSize;

        private void Awake()
        {
            // meshSize.y divides the scale; it stays 1 here, so the mesh is taken as one unit
            // tall.
            meshSize = Vector3.one;
        }

        private void Update()
        {
            if (pin != null)
            {
                switch (pin.Space)
                {
                    case Pin.PositionSpace.ViewSpace:
                        Vector3 viewportPos = pin.Position;
                        //the z of the viewport coordinates is view space and between [0:1]
                        //lerp between camera.nearClipPlane * 1.1f (because orientation pass gets culled) and camera.farClipPlane
                        //the .9 and 1.1 multiplicators are just not to hit exactly the border
                        viewportPos.z = Mathf.Lerp(activeCamera.nearClipPlane * 1.1f, activeCamera.farClipPlane * 0.9f, viewportPos.z);
                        // ViewportToWorldPoint reads z as the distance in front of the camera;
                        // with near 0.3 and far 1000, z 0 becomes 0.33 and z 0.5 about 450.2.
                        transform.position = activeCamera.ViewportToWorldPoint(viewportPos);
                        break;
                    case Pin.PositionSpace.WorldSpace:
                        transform.position = pin.Position;
                        break;
                    case Pin.PositionSpace.ObjectSpace:
                        Transform transformParent = pin.Transform;
                        // Without a Transform the object stays where it was last placed.
                        if (transformParent != null)
                        {
                            transform.position = pin.Transform.TransformPoint(pin.Position);
                        }
                        break;
                }

                UpdateOrientationAndScale();
            }
        }

        private void UpdateOrientationAndScale()
        {
            Vector3 cameraPosition = activeCamera.transform.position;
            Vector3 pinPosition = transform.position;
            Vector3 distance = pinPosition - cameraPosition;
            float distanceLength = distance.magnitude;
            float far = activeCamera.farClipPlane;
            float near = activeCamera.nearClipPlane;


            // t = (distance - near) / (far - near); Mathf.Lerp clamps t to [0, 1], so pins beyond
            // the far plane keep minSize.
            float persFactor = Mathf.Lerp(maxSize, minSize, (distanceLength - near) / (far - near));

            float halfAngleFOV = 0.5f * activeCamera.fieldOfView;

            // Distance times tan(fov/2) is half the visible height at that distance, so scale
            // grows linearly with distance; e.g. fov 60, distance 10, persFactor 0.1, Scale 1 and
            // aspect 1.5 give 0.1 × 5.77 × 1.5 ≈ 0.87.
            float scale = persFactor * ((distanceLength * Mathf.Tan(halfAngleFOV * Mathf.Deg2Rad)) / meshSize.y) * pin.Scale * (activeCamera.aspect);
            transform.localScale = new Vector3(scale, scale, scale);
            // The target lies one unit from the pin against the camera's forward axis, so the
            // object's forward ends up opposite the camera's and the pin stays parallel to the
            // image plane instead of aiming at the camera position.
            this.transform.LookAt(pinPosition - activeCamera.transform.forward, activeCamera.transform.up);
        }

        private void OnDragGesture(Vector2 position, GestureState state)
        {
            EventHandler<PinDragEventArgs> handler = PinDragEvent;
            if (handler != null)
            {
                handler(this, new PinDragEventArgs(position, state));
            }
        }

        #region IPinBehaviour implementation

        public Pin Pin
        {
            get { return pin; }
        }

        public GameObject GameObject
        {
            get { return gameObject; }
        }

        public void SetPin(Pin pointer, Camera camera)
        {
            pin = pointer;
            activeCamera = camera;
            // The pin takes the layer of the camera's game object; Update then runs at once so it
            // is placed without waiting a frame.
            gameObject.SetLayerRecursively(camera.gameObject.layer);
            Update();
        }

        #endregion

        #region - IDragGestureHandler implementation -
        void IDragGestureHandler.OnDrag(DragEventData eventData)
        {
            Camera camera = eventData.PointerEvent.pressEventCamera;
            //camera in case of UI it's the camera on the UI canvas
            float cameraResolutionWidth = camera.pixelWidth;
            float cameraResolutionHeight = camera.pixelHeight;
            //using the camera pixel dimensions to normalize position
            Vector3 normalizedPosition = eventData.PointerEvent.position;
            // E.g. a press at (960, 540) on a 1920×1080 camera gives (0.5, 0.5); the z component
            // is dropped when passed on as a Vector2.
            normalizedPosition.x *= 1 / cameraResolutionWidth;
            normalizedPosition.y *= 1 / cameraResolutionHeight;

            OnDragGesture(normalizedPosition, eventData.State);
        }
        #endregion
    }
}
