/*
 * Hides the cameras of AR and VR scene layers while a slideshow layer is shown, and restores them
 * afterwards. When a slideshow finishes fading in, each AR or VR layer above the bottom one has
 * its cameras' active states recorded and then deactivated. When a slideshow starts or ends fading
 * out, every recorded layer gets its cameras set back to the saved states, and the record is
 * dropped. The dictionary keyed by layer is the only state the handlers share.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.MLC;
using System.Collections.Generic;
using UnityEngine;

public class DisableCamerasOnLayer : MonoBehaviour
{
    [Inject]
    protected LayerStackManager layerStackManager;

    /// <summary>
    /// Stores each camera with its activeSelf from before disabling, so restoring returns every
    /// camera to its own earlier state rather than switching all of them on.
    /// </summary>
    Dictionary<IMLLayer, List<KeyValuePair<Camera, bool>>> layerCameras =
        new Dictionary<IMLLayer, List<KeyValuePair<Camera, bool>>>();

    void Start()
    {
        IoCContainer.Instance.BuildUp(this);

        layerStackManager.LayerStack.LayerFadeInEndEvent -= HandleLayerFadeInEndEvent;
        layerStackManager.LayerStack.LayerFadeInEndEvent += HandleLayerFadeInEndEvent;

        layerStackManager.LayerStack.LayerFadeOutStartEvent -= HandleLayerFadeOutStartEvent;
        layerStackManager.LayerStack.LayerFadeOutStartEvent += HandleLayerFadeOutStartEvent;

        layerStackManager.LayerStack.LayerFadeOutEndEvent -= HandleLayerFadeOutEndEvent;
        layerStackManager.LayerStack.LayerFadeOutEndEvent += HandleLayerFadeOutEndEvent;
    }

    private void HandleLayerFadeInEndEvent(object sender, MLLayerStack.LayerStackArgs e)
    {
        if (e.Layer is SlideshowLayer)
        {
            var layers = layerStackManager.LayerStack.Layers;
            // Start from 1, because first one (index = 0) is home layer
            for (int i = 1; i < layers.Length; i++)
            {
                DisableCameras(layers[i]);
            }
        }
    }

    private void HandleLayerFadeOutStartEvent(object sender, MLLayerStack.LayerStackArgs e)
    {
        if (!(e.Layer is SlideshowLayer))
        {
            return;
        }

        var layers = layerStackManager.LayerStack.Layers;
        for (int i = 0; i < layers.Length; i++)
        {
            EnableCameras(layers[i]);
        }
    }

    private void HandleLayerFadeOutEndEvent(object sender, MLLayerStack.LayerStackArgs e)
    {
        if (!(e.Layer is SlideshowLayer))
        {
            return;
        }

        var layers = layerStackManager.LayerStack.Layers;
        // This second pass normally finds nothing, because EnableCameras removes each record it
        // uses at fade-out start.
        for (int i = 0; i < layers.Length; i++)
        {
            EnableCameras(layers[i]);
        }
    }

    private void DisableCameras(IMLLayer layer)
    {
        // A layer already recorded is skipped, so a second slideshow cannot overwrite the saved
        // states with all-inactive ones.
        if ((layer is VRSceneLayer || layer is ARSceneLayer) && !layerCameras.ContainsKey(layer))
        {
            layerCameras[layer] = layer.Cameras.ConvertAll((c) =>
            {
                return new KeyValuePair<Camera, bool>(c, c.gameObject.activeSelf);
            });

            foreach (var camera in layer.Cameras)
            {
                camera.gameObject.SetActive(false);
            }
        }
    }

    private void EnableCameras(IMLLayer layer)
    {
        List<KeyValuePair<Camera, bool>> cameras;

        if (layerCameras.TryGetValue(layer, out cameras))
        {
            foreach (var cameraWithStatus in cameras)
            {
                cameraWithStatus.Key.gameObject.SetActive(cameraWithStatus.Value);
            }
            layerCameras.Remove(layer);
        }
    }
}
