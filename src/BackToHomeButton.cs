/*
 * Returns to the bottom layer of an injected layer stack by popping every layer above it.
 */
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.MLC;
using UnityEngine;

public class BackToHomeButton : MonoBehaviour
{
    [Inject]
    protected LayerStackManager layerStackManager;
    
    void Start()
    {
        IoCContainer.Instance.BuildUp(this);
    }
    
    public void GoToHomeMenu()
    {
        // Pop all layers except the home layer
        var layers = layerStackManager.LayerStack.Layers;
        // The array's length is fixed before the loop, so with three layers this pops twice and
        // leaves only index 0.
        for (int i = 0; i < layers.Length - 1; i++)
        {
            layerStackManager.LayerStack.Pop();
        }
    }
}
