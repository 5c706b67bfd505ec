/*
 * A MonoBehaviour that hands every Renderer under its GameObject to a shader switcher, then uses
 * that switcher to toggle between the fade material and the default material.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Shaders;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class FaderBehaviour : MonoBehaviour
	{
		#region Fields

		protected IShaderSwitcher shaderSwitcher;
		#endregion

		#region Public Methods

		public void Initialize(IShaderSwitcher shaderSwitcher, bool useSharedMaterial)
		{
			this.shaderSwitcher = shaderSwitcher;

			// The true argument includes renderers on inactive children, so hidden parts are
			// switched too. Initialize must run before any other member, because they all use
			// shaderSwitcher.
			var renderers = GetComponentsInChildren<Renderer>(true);
			this.shaderSwitcher.Initialize(renderers, useSharedMaterial);
		}

		public void EnableFadeMaterial()
		{
			shaderSwitcher.EnableShader();
		}

		public void EnableDefaultMaterial()
		{
			shaderSwitcher.DisableShader();
		}

		#endregion

		#region Properties

		public IList<Material> FadeMaterials
		{
			get
			{
				return shaderSwitcher.SwitchableMaterials;
			}
		}

		#endregion
	}
}
