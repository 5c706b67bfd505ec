/*
 * Holds the Unity-serialized references a VR scene layer needs and exposes each through a
 * read-only property. These are the background image, blur material, drag behaviour, color and
 * camera transitions, and background canvas. VRSceneLayer reads them to forward drag events, build
 * its focus transition and write the background material.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class VRSceneBehaviour : SceneBehaviour
    {
        [SerializeField] private RawImage backgroundImage;
        [SerializeField] private Material blurMaterial;
        [SerializeField] private SceneDragBehaviour backgroundDragBehaviour;
        /// <summary>
        /// VRSceneLayer puts this into its focus transition and sets it to value 1 when restoring
        /// the default transition.
        /// </summary>
        [SerializeField] private GraphicColorTransition graphicColorTransition;
        [SerializeField] private CameraControllerTransition cameraControllerTransition;
        [SerializeField] private Canvas backgroundCanvas;

        public RawImage BackgroundImage
        {
            get
            {
                return backgroundImage;
            }
        }

        public Material BlurMaterial
        {
            get
            {
                return blurMaterial;
            }
        }

        public Canvas BackgroundCanvas
        {
            get
            {
                return backgroundCanvas;
            }
        }

        public SceneDragBehaviour BackgroundDragBehaviour
        {
            get
            {
                return backgroundDragBehaviour;
            }
        }

        public GraphicColorTransition GraphicColorTransition
        {
            get
            {
                return graphicColorTransition;
            }
        }

        public CameraControllerTransition CameraControllerTransition
        {
            get
            {
                return cameraControllerTransition;
            }
        }
    }
}
