/*
 * Adapts a VRSceneBehaviour to the scene layer stack by forwarding its background canvas,
 * background drag events and camera controller transition. InitializeLayer must run first, since
 * every other member reads the behaviour it stores. The layer switches its inherited transition
 * between a focus container and the behaviour's own transition, and SetBackground writes into a
 * private copy of the background material.
 */
using Lorsavo.MagicLens.MLC;
using System;
using UnityEngine;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    public class VRSceneLayer : SceneLayer
    {
        private VRSceneBehaviour vrSceneBehaviour;
        private ContainerTransition focusTransition;

        private Material backgroundMaterial;

        public Canvas BackgroundCanvas
        {
            get
            {
                return vrSceneBehaviour.BackgroundCanvas;
            }
        }

        public event EventHandler<DragEventArgs> BackgroundDragEvent
        {
            add
            {
                vrSceneBehaviour.BackgroundDragBehaviour.DragEvent += value;
            }
            remove
            {
                vrSceneBehaviour.BackgroundDragBehaviour.DragEvent -= value;
            }
        }

        public CameraControllerTransition CameraControllerTransition
        {
            get
            {
                return vrSceneBehaviour.CameraControllerTransition;
            }
        }

        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // Expects a VRSceneBehaviour; any other type leaves the field null.
            vrSceneBehaviour = baseBehaviour as VRSceneBehaviour;

            base.InitializeLayer(layerStack, baseBehaviour);

            // The focus transition drives the graphic color and camera controller transitions
            // together as one.
            focusTransition = new ContainerTransition();
            focusTransition.transitions.Add(vrSceneBehaviour.GraphicColorTransition);
            focusTransition.transitions.Add(vrSceneBehaviour.CameraControllerTransition);
        }

        public void SetFocusTransition()
        {
            this.transition = focusTransition;
        }

        public void SetDefaultTransition()
        {
            // Sets the graphic color transition to its fading-in end value 1 before restoring the
            // behaviour's own transition.
            vrSceneBehaviour.GraphicColorTransition.UpdateTransition(1f, true);
            this.transition = vrSceneBehaviour.Transition;
        }

        public void ClearObjects()
        {
        }

        public override void SetBackground(Texture background, float alpha, Color color)
        {
            if (backgroundMaterial == null)
            {
                // The material is copied once so the texture and mix values below never change the
                // shared material asset that other images use.
                backgroundMaterial = UnityEngine.Object.Instantiate(vrSceneBehaviour.BackgroundImage.material);
                vrSceneBehaviour.BackgroundImage.material = backgroundMaterial;
            }

            backgroundMaterial.SetTexture("_BackgroundTex", background);
            backgroundMaterial.SetFloat("_Mix", alpha);
            vrSceneBehaviour.BackgroundImage.color = color;
        }

        public void SetLayerAttributes(VRScene vrScene)
        {
        }
    }
}
