/*
 * Initialize reads each renderer's shared material array and builds a same-shaped array in which
 * every non-null slot points at one switchable material per distinct original, either the original
 * itself or a copy. EnableShader sets each switchable material's shader from the function, then
 * gives the renderers those arrays. DisableShader puts the recorded shaders back and returns the
 * original arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.Shaders
{
    /// <summary>
    /// Switches renderers' materials to the shader a function gives for each material, and back to their own.
    /// Each distinct material is switched once, however many renderers or slots share it.
    /// </summary>
    public class ShaderSwitcher : IShaderSwitcher
    {
        private readonly Func<Material, Shader> shaderFor;
        private readonly List<Material> switchableMaterials = new List<Material>();
        /// <summary>
        /// Kept in step with switchableMaterials: entry i is the shader that material i had before
        /// switching.
        /// </summary>
        private readonly List<Shader> ownShaders = new List<Shader>();
        private Renderer[] renderers = new Renderer[0];
        private Material[][] ownMaterials;
        /// <summary>
        /// Same shape as ownMaterials; a slot whose original material is null stays null here.
        /// </summary>
        private Material[][] switchedMaterials;

        public ShaderSwitcher(Func<Material, Shader> shaderFor)
        {
            this.shaderFor = shaderFor;
        }

        public IList<Material> SwitchableMaterials
        {
            get { return switchableMaterials; }
        }

        public void Initialize(Renderer[] renderers, bool useSharedMaterial)
        {
            this.renderers = renderers;
            switchableMaterials.Clear();
            ownShaders.Clear();
            ownMaterials = new Material[renderers.Length][];
            switchedMaterials = new Material[renderers.Length][];

            // Keyed by original material, so one material used in two slots or on two renderers
            // yields a single copy and a single list entry.
            var switchableFor = new Dictionary<Material, Material>();
            for (int i = 0; i < renderers.Length; i++)
            {
                ownMaterials[i] = renderers[i].sharedMaterials;
                switchedMaterials[i] = new Material[ownMaterials[i].Length];
                for (int j = 0; j < ownMaterials[i].Length; j++)
                {
                    Material own = ownMaterials[i][j];
                    if (own == null)
                    {
                        continue;
                    }
                    Material switchable;
                    if (!switchableFor.TryGetValue(own, out switchable))
                    {
                        // Copies leave the renderers' own materials untouched and reach the
                        // renderers only when EnableShader assigns the switched arrays.
                        switchable = useSharedMaterial ? own : new Material(own);
                        switchableFor[own] = switchable;
                        switchableMaterials.Add(switchable);
                        ownShaders.Add(own.shader);
                    }
                    switchedMaterials[i][j] = switchable;
                }
            }
        }

        public virtual void EnableShader()
        {
            for (int i = 0; i < switchableMaterials.Count; i++)
            {
                switchableMaterials[i].shader = shaderFor(switchableMaterials[i]);
            }
            for (int i = 0; i < renderers.Length; i++)
            {
                renderers[i].sharedMaterials = switchedMaterials[i];
            }
        }

        public virtual void DisableShader()
        {
            for (int i = 0; i < switchableMaterials.Count; i++)
            {
                // With shared materials this restores the originals themselves, which every other
                // user of them also sees.
                switchableMaterials[i].shader = ownShaders[i];
            }
            for (int i = 0; i < renderers.Length; i++)
            {
                // Reassigning the original arrays takes any copies back off the renderers.
                renderers[i].sharedMaterials = ownMaterials[i];
            }
        }
    }
}
