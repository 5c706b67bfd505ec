/*
 * foundTargets is the state most methods share: a target is a key exactly while the models its
 * views load at TargetFound level are held. FoundTarget adds to it, HandleTargetLost and HideScene
 * remove and release, and an empty dictionary brings up the overlay. Tracker subscriptions are
 * made in ShowScene and dropped only when the layer raises FadeOutNoReturn. Camera events move all
 * four layer cameras and recompute their shared projection.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.Tracker;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Shows an <see cref="ARScene"/> in an <see cref="ARSceneLayer"/>. The cameras follow the tracker's camera pose
    /// and projection on the scene's targets; the transition and the zoom are applied on top. While no target is
    /// found the target-lost overlay shows, with the scene's image. A found target loads its views' <see cref="ModelLoadLevel.TargetFound"/>
    /// models and shows its default view when configured; a lost target hides its view and releases those models.
    /// </summary>
    public class ARSceneController : SceneController
    {
        private readonly IMagicLensSetup magicLensSetup;
        private readonly ITracker tracker;
        private readonly TrackerCameraController cameraController;
        /// <summary>
        /// Reused for every view; its UnityModels are read right after each CollectModels call.
        /// </summary>
        private readonly ModelCollector modelCollector = new ModelCollector();
        private readonly Dictionary<Target, List<UnityModel>> foundTargets = new Dictionary<Target, List<UnityModel>>();
        private ARScene arScene;
        private ARSceneLayer layer;

        public ARSceneController(IMagicLensSetup magicLensSetup, ITracker tracker, SceneManager sceneManager, LayerStackManager layerStackManager, HistoryStack historyStack)
            : base(sceneManager, layerStackManager, historyStack)
        {
            this.magicLensSetup = magicLensSetup;
            this.tracker = tracker;
            this.cameraController = new TrackerCameraController(tracker);
            // activeCameraController is the base field that UpdateProjectionMatrix reads for the
            // zoom and projection.
            this.activeCameraController = cameraController;
            // Both handlers use layer, which AcquireSceneLayer sets and ReleaseSceneLayer clears.
            cameraController.CameraPoseEvent += HandleCameraPose;
            cameraController.CameraProjectionEvent += HandleCameraProjection;
        }

        public override void Initialize(Scene scene)
        {
            base.Initialize(scene);
            // A scene that is not an ARScene makes this cast throw InvalidCastException.
            arScene = (ARScene)scene;

            // once: a fade still running when the scene is shown again goes on with the same fader
            magicLensSetup.TargetLostBehaviour.Initalize();
        }

        protected override SceneLayer AcquireSceneLayer()
        {
            layer = LayerStackManager.AcquireLayer<ARSceneLayer>();

            // A reused layer's camera would otherwise still carry the matrix
            // UpdateProjectionMatrix last set on it.
            layer.VirtualObjectsCamera.ResetProjectionMatrix();
            cameraController.InitializeFromCamera(layer.VirtualObjectsCamera, Matrix4x4.identity);
            cameraController.Start(arScene.Targets);

            return layer;
        }

        protected override void ReleaseSceneLayer()
        {
            // Stops pose and projection updates before layer becomes null.
            cameraController.Stop();
            LayerStackManager.Release(layer);
            layer = null;
        }

        protected override void UpdateProjectionMatrix()
        {
            // The product applies right to left: the tracker projection first, then the zoom in
            // clip space, then the transition. With identity transition and zoom, m is just the
            // tracker's projection.
            Matrix4x4 m = transitionMatrix * activeCameraController.ZoomMatrix * activeCameraController.ProjectionMatrix;

            // All four cameras get the same matrix, so objects, action points and toon passes line
            // up on screen.
            layer.VirtualObjectsCamera.projectionMatrix = m;
            layer.ActionPointsCamera.projectionMatrix = m;
            layer.ToonDepthCamera.projectionMatrix = m;
            layer.ToonObjectsCamera.projectionMatrix = m;
        }

        protected override void ShowScene()
        {
            base.ShowScene();

            ITargetLostBehaviour targetLost = magicLensSetup.TargetLostBehaviour;
            targetLost.InitTargetLostImage(arScene.TargetLostImage);

            // Subscribing before the loop does no harm: targets tracking now are found by the
            // loop, and later updates for them are skipped because they are then keys of
            // foundTargets.
            tracker.TargetUpdateEvent += HandleTargetUpdate;
            tracker.TargetLostEvent += HandleTargetLost;
            Layer.FadeOutNoReturnEvent += HandleLayerFadeOutNoReturn;
            foreach (Target target in arScene.Targets)
            {
                if (target.IsTracking)
                {
                    FoundTarget(target);
                }
            }

            if (foundTargets.Count == 0)
            {
                targetLost.ShowTargetLost();
            }
        }

        protected override void HideScene()
        {
            base.HideScene();

            // Every held model is released, but the tracker subscriptions stay until
            // FadeOutNoReturn.
            foreach (List<UnityModel> unityModels in foundTargets.Values)
            {
                ReleaseModels(unityModels);
            }
            foundTargets.Clear();
        }

        /// <summary>The scene leaves: it stops following the tracker, and the overlay leaves with it.</summary>
        private void HandleLayerFadeOutNoReturn(object sender, MLLayerStack.LayerStackArgs e)
        {
            // Removes itself, so it runs once per ShowScene.
            Layer.FadeOutNoReturnEvent -= HandleLayerFadeOutNoReturn;
            tracker.TargetUpdateEvent -= HandleTargetUpdate;
            tracker.TargetLostEvent -= HandleTargetLost;
            magicLensSetup.TargetLostBehaviour.HideTargetLost();
        }

        private void FoundTarget(Target target)
        {
            // A model used by several views of the target is added and loaded only once, because
            // of the Contains check.
            List<UnityModel> unityModels = new List<UnityModel>();
            foreach (View view in target.Views)
            {
                modelCollector.CollectModels(view, ModelLoadLevel.TargetFound);
                foreach (UnityModel unityModel in modelCollector.UnityModels)
                {
                    if (!unityModels.Contains(unityModel))
                    {
                        unityModels.Add(unityModel);
                        unityModel.Load();
                    }
                }
            }
            // The indexer overwrites an entry where Add would throw on a repeat.
            foundTargets[target] = unityModels;

            if (target.UseDefaultViewOnTargetFound && target.DefaultView != null)
            {
                target.DefaultView.Show(false);
            }

            // Any found target hides the overlay.
            magicLensSetup.TargetLostBehaviour.HideTargetLost();
        }

        private void HandleTargetUpdate(object sender, TrackerTargetUpdateArgs e)
        {
            Target target = arScene.Targets.Get(e.TargetName);
            // Unknown names and targets already found are ignored, so repeated updates load
            // nothing again.
            if (target != null && !foundTargets.ContainsKey(target))
            {
                FoundTarget(target);
            }
        }

        private void HandleTargetLost(object sender, TrackerTargetUpdateArgs e)
        {
            Target target = arScene.Targets.Get(e.TargetName);
            List<UnityModel> unityModels;
            if (target == null || !foundTargets.TryGetValue(target, out unityModels))
            {
                return;
            }
            // Removed before the count check below, so losing the last target shows the overlay.
            foundTargets.Remove(target);

            View activeView = ActiveView;
            // Only the active view of this target is hidden; views of other found targets stay.
            if (activeView != null && activeView.Target == target)
            {
                activeView.Hide();
            }
            ReleaseModels(unityModels);

            if (foundTargets.Count == 0)
            {
                magicLensSetup.TargetLostBehaviour.ShowTargetLost();
            }
        }

        private void HandleCameraPose(object sender, CameraPoseEventArgs e)
        {
            // Every camera gets the same pose, so all four render from the tracked camera
            // position.
            foreach (Camera camera in new[] { layer.VirtualObjectsCamera, layer.ActionPointsCamera, layer.ToonDepthCamera, layer.ToonObjectsCamera })
            {
                camera.transform.position = e.Position;
                camera.transform.rotation = e.Rotation;
            }
        }

        private void HandleCameraProjection(object sender, CameraProjectionEventArgs e)
        {
            // The event data is unused; the matrix is rebuilt from activeCameraController's
            // current projection and zoom.
            UpdateProjectionMatrix();
        }
    }
}
