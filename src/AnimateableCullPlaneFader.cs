using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Allows animating transition of posiion of clipping plane using transform component.
/// It extends CullPlaneFader component by extending "start" to "end" transform and "progress" property.
/// Please refer CullPlaneFader component for documentation about properties - PlanePosition and PlaneNormal.
/// The material copies created by this component are removed from memory upon destroy.
/// </summary>
public class AnimateableCullPlaneFader : MonoBehaviour
{
    /// <summary>
    /// This must match the keyword name the shader declares, or enabling it has no effect.
    /// </summary>
    private const string ICS_PLANE_FADER = "ICS_PLANE_FADER";

    /// <summary>  
    /// Reference to object whose materials needs to be updated to enable plane fader effect. 
    /// If referece is not specified then gameobject of the monobehaviour is used.
    /// </summary>
    [SerializeField]
    private GameObject targetObject;

    /// <summary>  
    /// Reference to start transform.
    /// </summary>
    [SerializeField]
    private Transform start;

    /// <summary>  
    /// Reference to end transform.
    /// </summary>
    [SerializeField]
    private Transform end;

    /// <summary>  
    /// Controls the position for plane fader.
    /// </summary>
    [SerializeField, Range(0, 1)]
    private float progress;

    /// <summary>  
    /// Controls the direction of shader property "_InvertCulling". 
    /// If set to false then objects on normal side of the plane at PlanePosition will not be visible.
    /// If set to true then objects on normal side of the plane at PlanePosition will be visible.
    /// </summary>
    [SerializeField]
    private bool invertCulling;

    /// <summary>  
    /// Flag to control use of shared material. If set true then shared material otherwise create new material
    /// for given renderer.
    /// </summary>
    [SerializeField]
    private bool useSharedMaterial = true;

    /// <summary>  
    /// Overall size of the indicator plane glow effect along the planenormal from the planeposition.
    /// </summary>
    [SerializeField]
    private float glowSize = 1f;

    /// <summary>  
    /// Exponent of the glow effect.
    /// </summary>
    [SerializeField]
    private float glowPower = 1f;

    /// <summary>  
    /// Color of the indicator plane glow effect.
    /// </summary>
    [SerializeField]
    private Color glowColor = Color.white;

    /// <summary>  
    /// Cached list of materials which are updated to use materail property from this component.
    /// </summary>
    private List<Material> materials = new List<Material>();

    /// <summary>  
    /// Property Id for shader property - "_GlowSize".
    /// </summary>
    private int glowSizeId = -1;

    /// <summary>  
    /// Property Id for shader property - "_GlowPower".
    /// </summary>
    private int glowPowerId = -1;

    /// <summary>  
    /// Property Id for shader property - "_GlowColor".
    /// </summary>
    private int glowColorId = -1;

    /// <summary>  
    /// Property Id for shader property - "_InvertCulling".
    /// </summary>
    private int invertCullingId = -1;

    /// <summary>  
    /// Property Id for shader property - "_PlaneOrigin".
    /// </summary>
    private int planeOriginId = -1;

    /// <summary>  
    /// Property Id for shader property - "_PlaneNormal".
    /// </summary>
    private int planeNormalId = -1;

    /// <summary>  
    /// Calculate Plane position between start transform and end transform with respect to progress.
    /// </summary>
    public Vector3 PlanePosition
    {
        get
        {
            // Progress 0 gives the start position, 1 the end position and 0.5 the midpoint.
            return Vector3.Lerp(start.position, end.position, progress);
        }
    }

    /// <summary>  
    /// Calculate Plane normal between forward direction of start transform and end transform with respect to progress.
    /// </summary>
    public Vector3 PlaneNormal
    {
        get
        {
            // A linear blend of two unit vectors is shorter than one in between. For example,
            // forwards (0,0,1) and (1,0,0) at 0.5 give (0.5,0,0.5), length about 0.707, which
            // normalizes to about (0.707,0,0.707). Opposite forwards at 0.5 give a zero vector,
            // which Normalize leaves at zero.
            Vector3 lerpedNormal = Vector3.Lerp(start.forward, end.forward, progress);
            lerpedNormal.Normalize();
            return lerpedNormal;
        }
    }

    /// <summary>  
    /// Initialize property ids of the shader properties.
    /// Update keyword of the referenced material.
    /// </summary>
    void Awake()
    {
        // if object reference is null then use object of this object.
        if (!targetObject)
        {
            // The target is resolved only in Awake, so assigning it later does not change which
            // materials are driven.
            targetObject = this.gameObject;
        }

        // ids of the shader properties.
        glowSizeId = Shader.PropertyToID("_GlowSize");
        glowPowerId = Shader.PropertyToID("_GlowPower");
        glowColorId = Shader.PropertyToID("_GlowColor");
        invertCullingId = Shader.PropertyToID("_InvertCulling");
        planeOriginId = Shader.PropertyToID("_PlaneOrigin");
        planeNormalId = Shader.PropertyToID("_PlaneNormal");

        // Get all the renderer.
        Renderer[] renderers = targetObject.GetComponentsInChildren<Renderer>(true);

        // dictionary to map references of materials of renderer with reference of updated material (if shared materal flag is false)
        Dictionary<Material, Material> materialMap = new Dictionary<Material, Material>();

        // iterate over the renderers
        foreach (Renderer renderer in renderers)
        {
            // get the all the shared materials
            Material[] sharedMaterials = renderer.sharedMaterials;
            // sharedMaterials returns a copy of the array, so edits here reach the renderer only
            // through the assignment after this loop.
            for (int i = 0; i < sharedMaterials.Length; i++)
            {
                Material material;
                // get the material reference
                Material sharedMaterial = sharedMaterials[i];
                // if updated refernce of material (if shared materal flag is false) is not already cached
                if(!materialMap.TryGetValue(sharedMaterial,out material))
                {
                    // based on true or false of property useSharedMaterial
                    // create a copy of the material or use same reference of the material
                    material = useSharedMaterial ? sharedMaterial : new Material(sharedMaterial);
                    // With shared materials the keyword and values are written to the asset itself
                    // and affect every object that uses it.
                    if(!useSharedMaterial)
                    {
                        // name the material to include "Instance" string so that it is easily detectble on inspector
                        material.name = material.name + " (Instance)";
                    }

                    // cache the reference for the material
                    materialMap[sharedMaterial] = material;
                }

                // store the reference to this renderer
                sharedMaterials[i] = material;
            }

            // Update the materials in renderer as well
            renderer.sharedMaterials = sharedMaterials;
        }

        // clear leftover materials and update with new materials
        materials.Clear();
        // Each distinct source material appears once, whether it is the original or its copy.
        materials.Capacity = materialMap.Count;
        materials.AddRange(materialMap.Values);

        // enable the feature on shader for all the materials
        for (int i = 0; i < materials.Count; i++)
        {
            // Awake runs before the first OnEnable, so the list is already filled when OnEnable
            // enables the keyword again.
            materials[i].EnableKeyword(ICS_PLANE_FADER);
        }
    }

    /// <summary>  
    /// Update the materials as properties in materials which are contolled by this component.
    /// </summary>
    private void Update()
    {
        // Without both transforms the materials keep their last written values and the keyword
        // stays on.
        if (!start || !end)
            return;

        // The Range attribute only limits the inspector. Values set by animation or code can fall
        // outside 0 to 1 and are clamped here.
        progress = Mathf.Clamp01(progress);

        UpdateMaterials();
    }

    /// <summary>  
    /// Update the properties in materials which are contolled by this component.
    /// </summary>
    void UpdateMaterials()
    {
        // get the plane position and normal
        Vector3 position = PlanePosition;
        Vector3 normal = PlaneNormal;

        // for all the materials update its properties which are contolled by this component
        for (int i = 0; i < materials.Count; i++)
        {
            Material material = materials[i];
            material.SetFloat(glowSizeId, glowSize);
            material.SetFloat(glowPowerId, glowPower);
            material.SetColor(glowColorId, glowColor);
            // The shader receives -1 when culling is inverted and +1 otherwise.
            material.SetInt(invertCullingId, invertCulling ? -1 : 1);
            material.SetVector(planeOriginId, position);
            material.SetVector(planeNormalId, normal);
        }
    }

    /// <summary>  
    /// Enable the plane fader feature.
    /// </summary>
    void OnEnable()
    {
        // for all the materials enable the ICS_PLANE_FADER keyword
        for (int i = 0; i < materials.Count; i++)
        {
            // On the first enable this repeats what Awake did. After a disable it turns the effect
            // back on.
            materials[i].EnableKeyword(ICS_PLANE_FADER);
        }

        // Update materials
        if (start && end)
            UpdateMaterials();
    }

    /// <summary>  
    /// Disable the plane fader feature.
    /// </summary>
    void OnDisable()
    {
        // for all the materials disable the ICS_PLANE_FADER keyword
        for (int i = 0; i < materials.Count; i++)
        {
            // Only the keyword is turned off. The plane and glow values stay on the materials.
            materials[i].DisableKeyword(ICS_PLANE_FADER);
        }
    }

    /// <summary>  
    /// Destroy the material references which were created by this class.
    /// </summary>
    void OnDestroy()
    {
        // Only copies made in Awake are destroyed. Shared material assets are left in place.
        if(!useSharedMaterial)
        {
            foreach (Material material in materials)
            {
                Destroy(material);
            }

            materials.Clear();
        }
    }
}
