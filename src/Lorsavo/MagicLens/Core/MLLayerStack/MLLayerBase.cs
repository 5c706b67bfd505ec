/*
 * Base for a layer in the layer stack. It wraps a behaviour's cameras and game object, assigns
 * camera depths and culling masks, and raises fade events that transitions and listeners observe.
 * InitializeLayer must run first, because it stores the stack and behaviour that every other
 * member reads, disables the layer, registers zoom receivers and builds the transition through the
 * subclass. SetCameraDepth gives the cameras consecutive depths and then lets the subclass place
 * its objects on Unity layers, while EnableLayer(false) gives any held Unity layers back to the
 * stack. FirstCamera and LastCamera are worked out lazily by sorting a copy of the camera list by
 * depth.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using UnityEngine;
using Object = UnityEngine.Object;
using Lorsavo.MagicLens.MLC;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{

    public abstract class MLLayerBase : IMLLayer, IZoomGestureReceiver
    {
        /// <summary>
        /// Fade events carry a progress value. A fade-in passes 0 at its start and 1 at its end, a
        /// fade-out passes 1 then 0, and the fading events pass whatever value the caller supplies.
        /// </summary>
        public event EventHandler<MLLayerStack.LayerStackArgs> FadeInStartEvent;

     
		public event EventHandler<MLLayerStack.LayerStackArgs> FadingInEvent;

        public event EventHandler<MLLayerStack.LayerStackArgs> FadeInEndEvent;

        public event EventHandler<MLLayerStack.LayerStackArgs> FadeOutStartEvent;

        public event EventHandler<MLLayerStack.LayerStackArgs> FadingOutEvent;

        public event EventHandler<MLLayerStack.LayerStackArgs> FadeOutEndEvent;

        public event EventHandler<MLLayerStack.LayerStackArgs> FadeOutNoReturnEvent;

        protected MLLayerStack layerStack;
        protected MLLayerBaseBehaviour baseBehaviour;

        protected IMLLayerTransition transition;

        /// <summary>
        /// Called at the end of InitializeLayer, after layerStack and baseBehaviour are set, so
        /// implementations may use both.
        /// </summary>
        protected abstract IMLLayerTransition SetupTransition();

        /// <summary>
        /// Unity layer indices held by this layer; EnableLayer(false) returns them to the stack and
        /// clears the field.
        /// </summary>
        protected int[] unityLayers;

        public IMLLayerTransition Transition
        {
            get { return transition; }
        }

        public int MaxCameraDepth
        {
            // Reads the depth of the last camera in list order, not the highest depth, and
            // truncates it to int; an empty camera list throws.
            get { return (int)baseBehaviour.Cameras[baseBehaviour.Cameras.Count - 1].depth; }
        }

        public List<Camera> Cameras
        {
            get { return baseBehaviour.Cameras; }
        }

        /// <summary>
        /// Cached by InitializeCameras; once both are non-null they are returned without sorting
        /// again.
        /// </summary>
        private Camera firstCamera;
        private Camera lastCamera;

        protected static readonly Lorsavo.MagicLens.Core.Logger.ILogger Log = LoggerFactory.GetLoggerForClass();

        public virtual Camera LastCamera
        {
            get
            {
                InitializeCameras();
                return lastCamera;
            }
        }

        public virtual Camera FirstCamera
        {
            get
            {
                InitializeCameras();
                return firstCamera;
            }
        }

        public GameObject LayerGameObject
        {
            get { return baseBehaviour.gameObject; }
        }

        public virtual void OnFadeInStart()
        {

            // Copying the delegate first means a handler unsubscribed between the check and the
            // call cannot leave a null to invoke.
            var eventHandler = FadeInStartEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, 0));
        }

        public virtual void OnFadingIn(float value)
        {
            var eventHandler = FadingInEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, value));
        }

        public virtual void OnFadeInEnd()
        {
            var eventHandler = FadeInEndEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, 1));
        }

        public virtual void OnFadeOutStart()
        {
            var eventHandler = FadeOutStartEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, 1));
        }

        public virtual void OnFadingOut(float value)
        {
            var eventHandler = FadingOutEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, value));
        }

        public virtual void OnFadeOutEnd()
        {
            var eventHandler = FadeOutEndEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, 0));
        }

        public virtual void OnFadeOutNoReturn()
        {
            var eventHandler = FadeOutNoReturnEvent;
            if (eventHandler != null)
                eventHandler(this, new MLLayerStack.LayerStackArgs(this, 0));
        }

        public void EnableLayer(bool enable)
        {
            // Deactivating the game object also stops its cameras and child objects from running
            // in Unity.
            baseBehaviour.gameObject.SetActive(enable);

            if (! enable && unityLayers != null)
            {
                layerStack.ReleaseUnityLayers(unityLayers);
                // Clearing the field after release makes a second EnableLayer(false) leave the
                // stack alone.
                unityLayers = null;
            }
        }

        public void SetCameraDepth(int depth)
        {
            // Each camera gets the next depth and renders only the Unity layer with that same
            // index. Starting at 8 with two cameras yields depths 8 and 9 with masks 256 and 512.
            foreach (var cam in baseBehaviour.Cameras)
            {
                cam.depth = depth;
                cam.cullingMask = 1 << depth;
                depth++;
            }

            // The subclass then moves its objects onto the layers the cameras now cull, so it has
            // to run after the depths are set.
            SetupUnityLayers();
        }

        protected void SetupUnityLayers(Camera cam, GameObject gameObject, int layer, bool recursively = true)
        {
            cam.cullingMask = 1 << layer;

            if (recursively)
                gameObject.SetLayerRecursively(layer);
            else
                gameObject.layer = layer;
        }

        protected void SetupUnityLayer(GameObject go, int layerId)
        {
            // Only the root's layer is checked: when it already equals layerId, the whole
            // hierarchy is left as it is.
            if (go.layer != layerId)
            {
                go.SetLayerRecursively(layerId);
            }
        }

        protected abstract void SetupUnityLayers();

        public virtual void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            this.layerStack = layerStack;
            this.baseBehaviour = baseBehaviour;

            // Layers start inactive; disabling here would also release Unity layers, though
            // normally none are held yet.
            EnableLayer(false);

            var zoomDispatcher = baseBehaviour.ZoomGestureDispatcher;
            // Clearing first leaves exactly two receivers, registered in this order: this layer,
            // then the stack.
            zoomDispatcher.RemoveAllReceivers();
            zoomDispatcher.AddGestureReceiver(this);
            zoomDispatcher.AddGestureReceiver(layerStack);

            transition = SetupTransition();
        }

        public virtual void EnableRendering()
        {
            foreach (var cam in Cameras)
            {
                cam.enabled = true;
            }

            LayerGameObject.SetActive(true);
        }

        /// <summary>
        /// Disables the rendering of the cameras and optionally disables the layergameobject as well.
        /// </summary>
        /// <param name="cameraOnly"> If true only the cameras will be disable. Otherwise also the gameobject will be set inactive.</param>
        public virtual void DisableRendering(bool cameraOnly = true)
        {
            foreach (var cam in Cameras)
            {
                cam.enabled = false;
            }

            if (! cameraOnly)
            {
                LayerGameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Resets all the projection matrix, field of view and aspect to the original value that was present when the component awoke.
        /// </summary>
        public virtual void ResetCameras()
        {
            foreach (var camera in Cameras)
            {
                ResetCamera(camera);
            }
        }

        protected void ResetCamera(Camera camera)
        {
            camera.ResetProjectionMatrix();
            camera.ResetFieldOfView();
            camera.ResetAspect();

            // For portrait views the field of view is widened by 1/aspect; with aspect 0.5 and 60
            // degrees the result is 120.
            if (camera.aspect < 1)
            {
                camera.fieldOfView *= 1F / camera.aspect;
            }
        }

        public abstract void SetBackground(Texture background, float alpha, Color color);

        /// <summary>
        /// Specifies if the layer wants to consume zoom events.
        /// This is queried by the ZoomGestureDispatcher.
        /// The default implementation returns always false.
        /// </summary>
        public virtual bool CanConsumeZoom(Core.InputController.ZoomEventData eventData)
        {
            return false;
        }

        /// <summary>
        /// Is called be the ZoomGestureDispatcher when the layer has registerd itself as a receiver with ZoomGestureDispatcher.AddGestureReceiver().
        /// The default implementation does nothing.
        /// </summary>
        public virtual bool OnZoom(Core.InputController.ZoomEventData eventData)
        {
            return false;
        }

        private void InitializeCameras()
        {
            if (firstCamera != null && lastCamera != null)
                return;

            // A copy is sorted so the behaviour's own list order, which SetCameraDepth and
            // MaxCameraDepth use, stays unchanged.
            List<UnityEngine.Camera> camerasCopy = new List<Camera>(this.Cameras);

            // The depth difference is truncated to int, so cameras whose depths differ by less
            // than 1 sort as equal.
            camerasCopy.Sort(delegate(Camera a, Camera b) { return (int)(a.depth - b.depth); });

            // An empty camera list throws here.
            firstCamera = camerasCopy[0];
            lastCamera = camerasCopy[camerasCopy.Count - 1];
        }
    }

}
