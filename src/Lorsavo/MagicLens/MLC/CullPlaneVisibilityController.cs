/*
 * Drives a cull-plane shader effect for a fading model. It supplies a CullPlaneShaderSwitcher and
 * writes the glow settings to each material. On each fade step it moves a plane from its start
 * pose to its end pose. LerpValues stores the interpolated plane in two fields, and
 * UpdateShaderValues sends those fields to the material, so for each fade value LerpValues must
 * run first.
 */
using Lorsavo.MagicLens.Core.Shaders;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	public class CullPlaneVisibilityController : ObjectFaderVisibilityController
	{
		#region Fields

		private Vector3 currentPosition;
		private Vector3 currentNormal;

		#endregion

		#region Constructors

		public CullPlaneVisibilityController(string id, UnityModel unityModel, IUnityProvider unityProvider) : base(id, unityModel, unityProvider)
		{
		}

		#endregion

		#region Properties

		public float GlowSize { get; set; }

		public float GlowPower { get; set; }

		public Color GlowColor { get; set; }

		public Vector3 StartPosition { get; set; }

		public Vector3 StartNormal { get; set; }

		public Vector3 EndPosition { get; set; }

		public Vector3 EndNormal { get; set; }

		#endregion
		

		protected override IShaderSwitcher CreateShaderSwitcher()
		{
			return new CullPlaneShaderSwitcher();
		}

		protected override void SetStaticShaderValues(Material material)
		{
			material.SetFloat("_GlowSize", GlowSize);
			material.SetFloat("_GlowPower", GlowPower);
			material.SetFloat("_InvertCulling", 1);
			material.SetColor("_GlowColor", GlowColor);
		}

		protected override void LerpValues(float fadeValue)
		{
			// Vector3.Lerp clamps fadeValue to 0..1. For example, 0.25 puts the plane origin a
			// quarter of the way from StartPosition to EndPosition.
			currentPosition = Vector3.Lerp(StartPosition, EndPosition, fadeValue);
			currentNormal = Vector3.Lerp(StartNormal, EndNormal, fadeValue);
		}

		protected override void UpdateShaderValues(Material material, float fadeValue)
		{
			material.SetVector("_PlaneOrigin", currentPosition);
			material.SetVector("_PlaneNormal", currentNormal);
		}
	}
}
