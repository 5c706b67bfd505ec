/*
 * Layer that hosts the tracker alignment UI on one dedicated Unity layer. It links itself to its
 * behaviour during initialization, uses an idle transition, and is shown or hidden by pushing
 * itself onto or popping itself off the layer stack.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Tracker;
using Lorsavo.MagicLens.Core.Logger;

namespace Lorsavo.MagicLens.MLC
{
    public class TrackerAlignmentLayer : MLLayerBase
    {
        public TrackerAlignmentLayerBehaviour settingsBehaviour;

        public TrackerAlignmentLayer()
        {
        }

        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // The behaviour must be linked before base initialization, because SetupUnityLayers
            // reads its camera and raycaster.
            settingsBehaviour = baseBehaviour as TrackerAlignmentLayerBehaviour;
            settingsBehaviour.SetLayer(this);

            base.InitializeLayer(layerStack, baseBehaviour);
        }

        protected override IMLLayerTransition SetupTransition()
        {
            return new IdleTransition();
        }

        protected override void SetupUnityLayers()
        {
            // Reserves one Unity layer. The raycaster mask then hits only that layer; for example,
            // layer 9 gives mask 1 << 9 = 512.
            int[] layers = unityLayers = layerStack.AcquireUnityLayers(1);
            SetupUnityLayers(settingsBehaviour.Cameras[0], settingsBehaviour.gameObject, layers[0], true);

            settingsBehaviour.PhysicsRaycaster.eventMask = 1 << layers[0];
        }

        public override void SetBackground(Texture background, float alpha, Color color)
        {
            // Intentionally does nothing beyond the warning.
            Log.Warn("SetBackground should not be called since it is not needed!");
        }

        public void Show()
        {
            // The behaviour wires its windows and gizmos before the layer goes onto the stack.
            settingsBehaviour.Show();

            layerStack.Push(this);
        }

        public void Hide()
        {
            layerStack.Pop(this);
        }
    }
}
