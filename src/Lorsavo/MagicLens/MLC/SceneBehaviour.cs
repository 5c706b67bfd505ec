/*
 * Exposes, through read-only getters, the object references that a scene layer's prefab assigns in
 * the Unity editor: five cameras, four content transforms, a depth shader, the zoom and transition
 * components and a template action point. It has no logic of its own beyond what it inherits from
 * MLLayerBaseBehaviour. Each getter returns its field exactly as serialized, so a slot left
 * unassigned comes back as null.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC
{
    /// <summary>
    /// The scene layers' prefab part: the cameras and content roots for the background, the virtual and toon objects
    /// and the action points, the zoom and the layer transition.
    /// </summary>
    public class SceneBehaviour : MLLayerBaseBehaviour
    {
        /// <summary>
        /// Unity fills these private fields from the serialized prefab because of SerializeField.
        /// Renaming one drops its assigned value from existing prefabs unless the old name is kept
        /// with FormerlySerializedAs.
        /// </summary>
        [SerializeField] private Camera backgroundCamera;
        [SerializeField] private Camera virtualObjectsCamera;
        [SerializeField] private Camera actionPointsCamera;
        [SerializeField] private Camera toonDepthCamera;
        [SerializeField] private Camera toonObjectsCamera;
        /// <summary>
        /// The four content roots are Transforms rather than GameObjects, so callers can parent
        /// objects under them directly.
        /// </summary>
        [SerializeField] private Transform backgroundContent;
        [SerializeField] private Transform virtualObjectsContent;
        [SerializeField] private Transform toonObjectsContent;
        [SerializeField] private Transform actionPointsContent;
        /// <summary>
        /// This only holds a reference to a shader asset; this class never applies it.
        /// </summary>
        [SerializeField] private Shader depthShader;
        [SerializeField] private CameraZoomBehaviour cameraZoomBehaviour;
        [SerializeField] private ProjectionTransition transition;
        /// <summary>
        /// The getter hands out the referenced object itself; it does not instantiate or copy it.
        /// </summary>
        [SerializeField] private GameObject templateActionPoint;

        public Camera BackgroundCamera
        {
            get
            {
                return backgroundCamera;
            }
        }

        public Camera VirtualObjectsCamera
        {
            get
            {
                return virtualObjectsCamera;
            }
        }

        public Camera ActionPointsCamera
        {
            get
            {
                return actionPointsCamera;
            }
        }

        public Camera ToonDepthCamera
        {
            get
            {
                return toonDepthCamera;
            }
        }

        public Camera ToonObjectsCamera
        {
            get
            {
                return toonObjectsCamera;
            }
        }

        public Transform BackgroundContent
        {
            get
            {
                return backgroundContent;
            }
        }

        public Transform VirtualObjectsContent
        {
            get
            {
                return virtualObjectsContent;
            }
        }

        public Transform ToonObjectsContent
        {
            get
            {
                return toonObjectsContent;
            }
        }

        public Transform ActionPointsContent
        {
            get
            {
                return actionPointsContent;
            }
        }

        public Shader DepthShader
        {
            get
            {
                return depthShader;
            }
        }

        public CameraZoomBehaviour CameraZoomBehaviour
        {
            get
            {
                return cameraZoomBehaviour;
            }
        }

        public ProjectionTransition Transition
        {
            get
            {
                return transition;
            }
        }

        public GameObject TemplateActionPoint
        {
            get
            {
                return templateActionPoint;
            }
        }
    }
}
