using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions
{
    public static class RendererExtensions
    {
        /// <summary>
        /// Destroys the renderer's own material instances (<c>materials</c>); shared materials stay.
        /// </summary>
        public static void DestroyMaterials(this Renderer renderer)
        {
            foreach (Material material in renderer.materials)
            {
                Object.Destroy(material);
            }
        }
    }
}
