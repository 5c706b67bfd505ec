using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Shaders
{
    /// <summary>
    /// Switches the materials of a set of renderers to another shader (e.g. a fade shader) and back.
    /// </summary>
    public interface IShaderSwitcher
    {
        /// <summary>
        /// The materials whose shader is switched; set their properties while the shader is enabled.
        /// </summary>
        IList<Material> SwitchableMaterials { get; }

        /// <summary>
        /// Takes the renderers' materials. With useSharedMaterial the shared materials themselves are switched
        /// (no copies, affecting every user of them); otherwise copies of them are made for these renderers.
        /// </summary>
        void Initialize(Renderer[] renderers, bool useSharedMaterial);

        void EnableShader();

        void DisableShader();
    }
}
