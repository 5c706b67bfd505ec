// Stand-in for the Unity engine (UnityEngine.LayerMask): a bit mask of layers; layer names are Unity's built-in ones
// plus the project's FadeLayer.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "FadeLayer", 31 }
        };

        private int mask;

        public int value
        {
            get { return mask; }
            set { mask = value; }
        }

        public static implicit operator int(LayerMask layerMask)
        {
            return layerMask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask layerMask;
            layerMask.mask = intVal;
            return layerMask;
        }

        public static int NameToLayer(string layerName)
        {
            int layer;
            return Layers.TryGetValue(layerName, out layer) ? layer : -1;
        }
    }
}
