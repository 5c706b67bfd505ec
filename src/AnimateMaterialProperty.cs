using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Update the properties of all the materials of child renderers on given gamobject or children.
/// Property type can be Float, Color or Vector4.
/// </summary>
public class AnimateMaterialProperty : MonoBehaviour
{
	/// <summary>
	/// Types of properties supported by Unity Shader.
	/// </summary>
	private enum PropertyType
	{
		/// <summary>
		/// The inspector saves this enum as its integer value, so reordering the members changes
		/// what existing scenes have stored.
		/// </summary>
		Float,
		Color,
		Vector4
	}

	/// <summary>
	/// Name of the Shader Property whose materials needs to be animated/animatable.
	/// </summary>
	[SerializeField]
	private string parameterName;

	/// <summary>
	/// Type of the property for the shader property in concern.
	/// </summary>
	[SerializeField]
	private PropertyType type;

	/// <summary>
	/// Value of Shader Property in concern.
	/// </summary>
	[SerializeField]
	private float floatValue;

	/// <summary>
	/// Value of Shader Property in concern.
	/// </summary>
	[SerializeField]
	private Color colorValue;
	
	/// <summary>
	/// Value of Shader Property in concern.
	/// </summary>
	[SerializeField]
	private Vector4 vectorValue;

	/// <summary>
	/// Reference of materials which are using given shader and needs to be animated.
	/// </summary>
	private List<Material> materials;

	/// <summary>
	/// Id of the shader property.
	/// </summary>
	private int propertyId;

	/// <summary>
	/// If false the only materail on the renderer attached on this obect is animated.
	/// </summary>
	[SerializeField]
	private bool forAllChildren = true;

	/// <summary>
	/// The material list is built once here, so renderers or materials added later are never
	/// animated.
	/// </summary>
	private void Start()
	{
		// Utility call to get the id of property based on name of the property, id is
		// much more performant way of getting and setting the value of the shader property.
		propertyId = Shader.PropertyToID(parameterName);

		// Collect all the materials which uses the given property.
		HashSet<Material> materialSet = new HashSet<Material>();

		// if forAllChildren is true
		if (forAllChildren)
		{
			// collect all the renderers in children
			List<Renderer> renderers = new List<Renderer>();
			// The true flag includes inactive children, and the list also holds the renderer on
			// this GameObject itself.
			GetComponentsInChildren(true, renderers);

			// to support two different behaviours controlled by this component on same or different properties
			// of shared materials of renderers this component will skip all the renderes which are controlled
			// by other components of same type on child objects (if present)
			AnimateMaterialProperty[] animProps = GetComponentsInChildren<AnimateMaterialProperty>();
			// Only active components are found here, so a component on an inactive child does not
			// exclude its renderers.
			HashSet<Renderer> excludedRenderers = new HashSet<Renderer>();
			for (int i = 0; i < animProps.Length; i++)
			{
				AnimateMaterialProperty animProp = animProps[i];
				// This also skips any second component of this type on the same GameObject, so
				// their renderers stay in this list.
				if (animProp.gameObject == gameObject)
					continue;

				// Every renderer under another component's object is excluded, even if that
				// component drives a different property.
				Renderer[] otherRenderers = animProp.gameObject.GetComponentsInChildren<Renderer>(true);
				foreach (Renderer renderer in otherRenderers)
				{
					excludedRenderers.Add(renderer);
				}
			}

			// remove all the excluding rendeers from renderers list
			renderers.RemoveAll((r) => excludedRenderers.Contains(r));

			// collect all the materials of given property from all the renderers
			foreach (Renderer renderer in renderers)
			{
				// These are shared materials, so the values set each frame change the material
				// asset for every renderer that uses it. The HashSet keeps a material used by
				// several renderers to a single entry.
				Material[] materials = renderer.sharedMaterials;
				for (int i = 0; i < materials.Length; i++)
				{
					materialSet.Add(materials[i]);
				}
			}
		}
		// if single object is to be animated collect all materials which has shader properties in concern
		else
		{
			Renderer renderer = GetComponent<Renderer>();
			if(renderer != null)
			{
				Material[] materials = renderer.sharedMaterials;
				for (int i = 0; i < materials.Length; i++)
				{
					materialSet.Add(materials[i]);
				}
			}
		}

		// remove all the materials without the shader property (may be due to shader assignment issue.)
		materialSet.RemoveWhere((m) => !m.HasProperty(propertyId));
		// The set has already removed duplicates, so each material is written once per frame.
		materials = new List<Material>(materialSet);
	}

	/// <summary>
	/// The serialized value is pushed every frame, so changes from the inspector or an animation
	/// clip show up right away.
	/// </summary>
	private void Update()
	{
		// switch on the type of the property
		switch (type)
		{
			case PropertyType.Color:
				UpdateColor();
				break;

			case PropertyType.Float:
				UpdateFloat();
				break;

			case PropertyType.Vector4:
				UpdateVector4();
				break;
		}
	}

	/// <summary>
	/// Update all the materials with respect to new color value.
	/// </summary>
	private void UpdateColor()
	{
		for (int i = 0; i < materials.Count; i++)
		{
			materials[i].SetColor(propertyId, colorValue);
		}
	}

	/// <summary>
	/// Update all the materials with respect to new float value.
	/// </summary>
	private void UpdateFloat()
	{
		for (int i = 0; i < materials.Count; i++)
		{
			materials[i].SetFloat(propertyId, floatValue);
		}
	}

	/// <summary>
	/// Update all the materials with respect to new Vector4 value.
	/// </summary>
	private void UpdateVector4()
	{
		for (int i = 0; i < materials.Count; i++)
		{
			materials[i].SetVector(propertyId, vectorValue);
		}
	}
}
