/*
 * Adds generic queries over a layer stack's layers: how many are of type T, and the first or last
 * index of one, with -1 when none match.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;

namespace Lorsavo.MagicLens.MLC
{
  public static class LayerStackManagerExt
  {
    public static int LayersInStack<T>(this LayerStackManager layerMgr) where T : IMLLayer
    {
      int count = 0;
      foreach (IMLLayer layer in layerMgr.LayerStack.Layers)
        if (layer is T) count++;

      return count;
    }

    public static int FindFirstIndexOfLayer<T>(this LayerStackManager layerMgr) where T : IMLLayer
    {
      var layers = layerMgr.LayerStack.Layers;
      for (int i = 0; i < layers.Length; i++)
      {
        if (layers[i] is T) return i;
      }

      return -1;
    }

    /// <summary>
    /// Scans from the end of the array, so with layers [Home, AR, AR] it returns 2 where
    /// FindFirstIndexOfLayer returns 1.
    /// </summary>
    public static int FindLastIndexOfLayer<T>(this LayerStackManager layerMgr) where T : IMLLayer
    {
      var layers = layerMgr.LayerStack.Layers;
      for (int i = layers.Length - 1; i >= 0; i--)
      {
        if (layers[i] is T) return i;
      }

      return -1;
    }

  }
}
