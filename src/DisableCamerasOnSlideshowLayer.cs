/*
 * When a slideshow layer finishes fading in, this deactivates the camera GameObjects of every VR
 * or AR scene layer in the stack except the one at index 0, and remembers each camera's earlier
 * active state. When a slideshow layer starts or finishes fading out, those states are put back
 * for every layer. The dictionary is the shared state: a layer has an entry only while its cameras
 * are held disabled, and restoring removes the entry. Because of that, the fade-out-end pass does
 * nothing for layers that the fade-out-start pass already restored.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using System.Collections.Generic;
using UnityEngine;

public class DisableCamerasOnSlideshowLayer : MonoBehaviour
{
    [Inject] protected Lorsavo.MagicLens.MLC.LayerStackManager layerStackManager;

    /// <summary>
    /// Maps each layer whose cameras are currently disabled to a snapshot of its cameras paired
    /// with the activeSelf value they had before being disabled.
    /// </summary>
    private Dictionary<IMLLayer, List<KeyValuePair<Camera, bool>>> layerCameras = new Dictionary<IMLLayer, List<KeyValuePair<Camera, bool>>>();

    private void Start()
    {
        IoCContainer.Instance.BuildUp(this);

        // Removing each handler before adding it means this instance never has the same handler
        // attached twice.
        layerStackManager.LayerStack.LayerFadeInEndEvent -= HandleLayerFadeInEndEvent;
        layerStackManager.LayerStack.LayerFadeInEndEvent += HandleLayerFadeInEndEvent;
        layerStackManager.LayerStack.LayerFadeOutStartEvent -= HandleLayerFadeOutStartEvent;
        layerStackManager.LayerStack.LayerFadeOutStartEvent += HandleLayerFadeOutStartEvent;
        layerStackManager.LayerStack.LayerFadeOutEndEvent -= HandleLayerFadeOutEndEvent;
        layerStackManager.LayerStack.LayerFadeOutEndEvent += HandleLayerFadeOutEndEvent;
    }

    private void HandleLayerFadeInEndEvent(object sender, MLLayerStack.LayerStackArgs e)
    {
        if (e.Layer is Lorsavo.MagicLens.MLC.SlideshowLayer)
        {
            var layers = layerStackManager.LayerStack.Layers;
            // do not disable main layer 
            for (int i = 1; i < layers.Length; i++)
            {
                // No layer type is filtered here, because DisableCameras ignores any layer that is
                // neither a VR nor an AR scene layer.
                DisableCameras(layers[i]);
            }
        }
    }

    private void HandleLayerFadeOutStartEvent(object sender, MLLayerStack.LayerStackArgs e)
    {
        if (!(e.Layer is Lorsavo.MagicLens.MLC.SlideshowLayer))
        {
            return;
        }

        var layers = layerStackManager.LayerStack.Layers;

        // The loop starts at 0 here, but index 0 never has an entry in the dictionary, so
        // EnableCameras leaves that layer alone.
        for (int i = 0; i < layers.Length; i++)
        {
            EnableCameras(layers[i]);
        }
    }

    private void HandleLayerFadeOutEndEvent(object sender, MLLayerStack.LayerStackArgs e)
    {
        if (!(e.Layer is Lorsavo.MagicLens.MLC.SlideshowLayer))
        {
            return;
        }

        var layers = layerStackManager.LayerStack.Layers;

        for (int i = 0; i < layers.Length; i++)
        {
            EnableCameras(layers[i]);
        }
    }

    private void DisableCameras(IMLLayer layer)
    {
        // The ContainsKey check keeps the first snapshot when a second fade-in comes before any
        // fade-out. Otherwise cameras already switched off would be recorded as inactive and stay
        // off for good.
        if ((layer is VRSceneLayer || layer is ARSceneLayer) && !layerCameras.ContainsKey(layer))
        {
            // The state is captured before any camera is deactivated, so a camera that was already
            // inactive is restored as inactive.
            layerCameras[layer] = layer.Cameras.ConvertAll<KeyValuePair<Camera, bool>>(c => new KeyValuePair<Camera, bool>(c, c.gameObject.activeSelf));
            foreach (Camera camera in layer.Cameras)
            {
                camera.gameObject.SetActive(false);
            }
        }
    }

    private void EnableCameras(IMLLayer layer)
    {
        List<KeyValuePair<Camera, bool>> cameras;
        // Layers with no entry are skipped. These are layers that were never disabled, or that an
        // earlier fade-out handler already restored.
        if (layerCameras.TryGetValue(layer, out cameras))
        {
            foreach (KeyValuePair<Camera, bool> cameraWithStatus in cameras)
            {
                cameraWithStatus.Key.gameObject.SetActive(cameraWithStatus.Value);
            }
            // Removing the entry lets the next slideshow fade-in take a fresh snapshot.
            layerCameras.Remove(layer);
        }
    }
}
