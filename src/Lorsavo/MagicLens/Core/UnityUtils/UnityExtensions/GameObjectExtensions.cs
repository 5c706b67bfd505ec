using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions
{
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Puts the object and all its descendants, inactive ones too, on the given layer.
        /// </summary>
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            foreach (Transform child in gameObject.transform)
            {
                child.gameObject.SetLayerRecursively(layer);
            }
        }

        /// <summary>
        /// The components on the object that implement the interface T.
        /// </summary>
        public static IEnumerable<T> GetComponentsByInterface<T>(this GameObject gameObject) where T : class
        {
            List<T> found = new List<T>();
            foreach (Component component in gameObject.GetComponents<Component>())
            {
                T match = component as T;
                if (match != null)
                {
                    found.Add(match);
                }
            }
            return found;
        }

        /// <summary>
        /// The world bounds of the renderers in the object and its descendants (inactive ones too when asked);
        /// empty when there is none.
        /// </summary>
        public static NBounds CalculateBounds(this GameObject gameObject, bool includeInactive)
        {
            NBounds bounds = new NBounds();
            foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(includeInactive))
            {
                bounds.Encapsulate(renderer.bounds);
            }
            return bounds;
        }
    }
}
