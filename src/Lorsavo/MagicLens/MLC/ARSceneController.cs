using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// Shows an <see cref="ARScene"/> in an <see cref="ARSceneLayer"/>. The cameras keep the pose and projection the
    /// layer gives them; the transition and the zoom are applied on top.
    /// </summary>
    public class ARSceneController : SceneController
    {
        private ARSceneLayer layer;
        private StaticCameraController cameraController;

        public ARSceneController(SceneManager sceneManager, LayerStackManager layerStackManager, HistoryStack historyStack)
            : base(sceneManager, layerStackManager, historyStack)
        {
            this.cameraController = new StaticCameraController();
            this.activeCameraController = cameraController;
        }

        protected override SceneLayer AcquireSceneLayer()
        {
            layer = LayerStackManager.AcquireLayer<ARSceneLayer>();

            layer.VirtualObjectsCamera.ResetProjectionMatrix();
            cameraController.InitializeFromCamera(layer.VirtualObjectsCamera, Matrix4x4.identity);
            UpdateProjectionMatrix();

            return layer;
        }

        protected override void ReleaseSceneLayer()
        {
            LayerStackManager.Release(layer);
            layer = null;
        }

        protected override void UpdateProjectionMatrix()
        {
            Matrix4x4 m = transitionMatrix * activeCameraController.ZoomMatrix * activeCameraController.ProjectionMatrix;

            layer.VirtualObjectsCamera.projectionMatrix = m;
            layer.ActionPointsCamera.projectionMatrix = m;
            layer.ToonDepthCamera.projectionMatrix = m;
            layer.ToonObjectsCamera.projectionMatrix = m;
        }
    }
}
