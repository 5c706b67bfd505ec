/*
 * Prepares and shows a view point inside a VR scene. PrepareView optionally loads a model, then
 * makes the view point's scene and view visible, and raises ViewReadyEvent once they are. A later
 * Show moves the camera through the VR controller, handing over either the camera controller of
 * the scene that was active before or the view that was active before. Hide, or hiding the view,
 * releases the model and discards that pending state. Projection matrix resets from the VR
 * controller are forwarded through ResetProjectionMatrixEvent.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using UnityEngine;
using ILogger = Lorsavo.MagicLens.Core.Logger.ILogger;

namespace Lorsavo.MagicLens.MLC
{
    public class ViewPointControllerHelper
    {
        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        private IViewPoint viewPoint;
        private SceneManager sceneManager;
        private VRScene vrScene;
        /// <summary>
        /// Set only when PrepareView had to switch scenes; Show consumes it once and clears it.
        /// </summary>
        private CameraController sceneCameraController;
        /// <summary>
        /// Set only when PrepareView had to switch views inside an already visible scene; Show
        /// consumes it once and clears it.
        /// </summary>
        private View viewBefore;
        private Model model;

        public ViewPointControllerHelper(SceneManager sceneManager, IViewPoint viewPoint)
            : this(sceneManager, viewPoint, null)
        {
        }

        public ViewPointControllerHelper(SceneManager sceneManager, IViewPoint viewPoint, Model model)
        {
            this.viewPoint = viewPoint;
            this.sceneManager = sceneManager;
            this.model = model;

            vrScene = viewPoint.View.Scene as VRScene;
            // For a scene that is not a VR scene, vrScene stays null and PrepareView does nothing.
            if (vrScene == null)
            {
                Log.ErrorFormat("A view-point '{0}' is only valid in a view of a VR scene. The scene '{1}' is not a VR scene.",
                    viewPoint.Id, viewPoint.View.Scene.Id);
                return;
            }

            vrScene.VRController.ResetProjectionMatrixEvent += HandleResetProjectionMatrix;
        }

        public event System.EventHandler ViewReadyEvent;

        public event EventHandler<VRSceneController.ResetProjectionMatrixEventArgs> ResetProjectionMatrixEvent;

        public VRScene VRScene
        {
            get
            {
                return vrScene;
            }
        }

        public void PrepareView()
        {
            // While the camera is lerping, the call is ignored entirely and no ready event is
            // raised.
            if (vrScene == null || vrScene.VRController.IsCameraLerpActive)
            {
                // dont fade out - ignore!
                return;
            }

            if (model != null)
            {
                model.Load();

                // Hiding the view later routes to HideView, which unsubscribes and releases the
                // model.
                viewPoint.View.ViewHiddenEvent += HandleViewHidden;
                // A model that is not yet loaded defers ShowView to its loaded event; an already
                // loaded one continues at once.
                if (model.State < EntityState.Loaded)
                {
                    model.UnityModel.ModelLoadedEvent += HandleModelLoaded;
                }
                else
                {
                    ShowView();
                }
            }
            else
            {
                ShowView();
            }
        }

        public void Show()
        {
            Scene currentScene = viewPoint.View.Scene;
            // This is only logged; the camera move below is still attempted.
            if (currentScene.State != EntityState.Visible)
            {
                Log.ErrorFormat("Scene {0} is not ready for ViewPoint {1}! The View needs to be prepared first.", currentScene.Id, viewPoint.Id);
            }

            // After a scene switch the VR controller receives the previous scene's camera
            // controller; otherwise it receives the view that was active before, which is null
            // when the view was already visible.
            if (sceneCameraController != null)
            {
                // Show scene 
                vrScene.VRController.ShowViewPoint(sceneCameraController, viewPoint);
                sceneCameraController = null;
            }
            else
            {
                vrScene.VRController.ShowViewPoint(viewPoint, viewBefore);
                viewBefore = null;
            }
        }

        public void Hide()
        {
            HideView();
        }

        private void ShowView()
        {
            // Clearing both first ensures that exactly the case chosen below leaves its state for
            // Show.
            sceneCameraController = null;
            viewBefore = null;

            View view = viewPoint.View;

            // Case 1: the scene is not visible, so the active scene's camera controller is saved
            // and the ready event waits for the scene to become visible. Case 2: the scene is
            // visible but the view is not, so the active view is saved, this view is shown and the
            // helper is ready at once. Case 3: both are visible and it is ready immediately.
            if (vrScene.State != EntityState.Visible)
            {
                //  Scene
                //  IF SCENE NOT VISIBLE
                //    SAVE SCENE CAM CONTROLLER
                sceneCameraController = sceneManager.ActiveScene.Controller.CameraController;
                vrScene.SceneVisibleEvent += HandleSceneVisible;
                vrScene.Show(view, true);
            }
            else if (view.State != EntityState.Visible)
            {
                viewBefore = sceneManager.ActiveView;
                view.Show(false);
                OnViewPointReady();
            }
            else
            {
                OnViewPointReady();
            }
        }

        private void HideView()
        {
            viewPoint.View.ViewHiddenEvent -= HandleViewHidden;


            if (model != null)
            {
                // Unsubscribing before release prevents a load that finishes later from running
                // ShowView on a released model.
                model.UnityModel.ModelLoadedEvent -= HandleModelLoaded;
                model.Release();
            }

            sceneCameraController = null;
            viewBefore = null;
        }

        private void HandleModelLoaded(object sender, UnityModelEventArgs e)
        {
            // One-shot handler: removed before ShowView so a later load event cannot prepare the
            // view again.
            model.UnityModel.ModelLoadedEvent -= HandleModelLoaded;
            ShowView();
        }

        private void HandleSceneVisible(object sender, SceneEventArgs sceneArgs)
        {
            // One-shot handler: removed so only the scene switch begun by ShowView produces a
            // ready event.
            vrScene.SceneVisibleEvent -= HandleSceneVisible;
            OnViewPointReady();
        }

        private void HandleViewHidden(object sender, ViewEventArgs e)
        {
            HideView();
        }

        private void HandleResetProjectionMatrix(object sender, VRSceneController.ResetProjectionMatrixEventArgs e)
        {
            OnResetProjectionMatrix(e.Cameras);
        }

        private void OnViewPointReady()
        {
            // Copying the delegate to a local avoids a null call if the last handler unsubscribes
            // between the check and the invocation.
            var handler = ViewReadyEvent;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        private void OnResetProjectionMatrix(List<Camera> cameras)
        {
            EventHandler<VRSceneController.ResetProjectionMatrixEventArgs> handler = ResetProjectionMatrixEvent;
            if (handler != null)
            {
                handler(this, new VRSceneController.ResetProjectionMatrixEventArgs(cameras));
            }
        }
    }
}
