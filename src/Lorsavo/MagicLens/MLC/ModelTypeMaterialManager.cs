/*
 * Assigns materials to a newly instantiated model according to its ModelType, using a serialized
 * list of type and material pairs. If the list has a material for the type, every material slot of
 * every renderer in the model is replaced by that one material. If it has none, the model keeps
 * its own materials. Those whose shader name starts with Standard get a render queue chosen from
 * their blend mode.
 */
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
	/// <summary>
	/// A serializable pair edited in the Unity inspector and read-only at runtime.
	/// </summary>
	[System.Serializable]
	public class ModelTypeMaterial
	{
		#region Serialized Unity Fields

		[SerializeField] private ModelType modelType;
		[SerializeField] private Material material;

		#endregion

		#region Properties

		public ModelType ModelType { get { return modelType; } }
		
		public Material Material { get { return material; }}

		#endregion
	}

	/// <summary>
	///  The ModelTypeManager manages the materials of models attached to this object.
	///  The property `_ModelType` in the material will be set according to the ModelType entries.
	/// </summary>
	public class ModelTypeMaterialManager : MonoBehaviourWithLogger
	{
		#region Serialized Fields

		[SerializeField]
		private List<ModelTypeMaterial> modelTypeMaterials;

		#endregion

		#region Public Methods

		public void SetMaterials(UnityModel unityModel)
		{
			// try to get material
			var material = GetMaterial(unityModel.ModelType);

			// assign however found material to the unityModel, if it's missing set to null.
			if (material == null)
			{
				Log.InfoFormat("No materials defined for UnityModel with ID '{0}' and ModelType {1}", unityModel.Id, unityModel.ModelType);
				
				var renderers = unityModel.GameObject.GetComponentsInChildren<Renderer>(true);
				foreach (var renderer in renderers)
				{
					for (int i = 0; i < renderer.sharedMaterials.Length; i++)
					{
						// A slot with a null material or a null shader only logs a warning.
						if (renderer.sharedMaterials[i] != null && renderer.sharedMaterials[i].shader != null)
						{
							if (renderer.sharedMaterials[i].shader.name.StartsWith("Standard"))
							{
								var mode = (Core.BasicTypes.BlendMode)renderer.sharedMaterials[i].GetFloat("_Mode");
								switch (mode)
								{
									case Core.BasicTypes.BlendMode.Opaque:
										// These values match Unity's Geometry (2000), AlphaTest
										// (2450) and Transparent (3000) queues. The edits are made
										// on shared materials, so every renderer using the same
										// material sees them.
										renderer.sharedMaterials[i].renderQueue = 2000;
									break;
									case Core.BasicTypes.BlendMode.Cutout:
										renderer.sharedMaterials[i].renderQueue = 2450;
									break;
									case Core.BasicTypes.BlendMode.Fade:
									case Core.BasicTypes.BlendMode.Transparent:
										renderer.sharedMaterials[i].renderQueue = 3000;
									break;
								}
							}
						}
						else
						{
							Debug.LogWarning("Missing material in model " + renderer.gameObject.name);
						}
					}
				}
				return;
			}

			var modelRenderers = unityModel.GameObject.GetComponentsInChildren<Renderer>(true);
			foreach (var renderer in modelRenderers)
			{
				// Reading renderer.materials gives per-renderer instances. The array is rebuilt so
				// the slot count stays the same while each slot gets the type's material.
				var newMaterials = new Material[renderer.materials.Length];
				for (int i = 0; i < renderer.materials.Length; i++)
				{
					newMaterials[i] = material;
				}

				renderer.materials = newMaterials;
			}
			Log.InfoFormat("Set materials for UnityModel with ID '{0}' and ModelType {1}", unityModel.Id, unityModel.ModelType);
		}
		
		#endregion

		#region Private Methods

		private Material GetMaterial(ModelType type)
		{
			// The first entry with a matching type wins; null means no entry matches.
			foreach (var modelTypeMaterial in modelTypeMaterials)
			{
				if (modelTypeMaterial.ModelType == type)
				{
					return modelTypeMaterial.Material;
				}
			}

			return null;
		}
		#endregion
	}
}
