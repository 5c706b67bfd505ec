using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.InputController;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Core.MLLayerStack
{
    /// <summary>
    /// The MLLayerStack is a stack of different layers with different render priorities.
    /// Only the upper layer is visible if a layer is opaque.
    /// New layers can be pushed on top of the layer stack. New layers can only be created by using the LayerFactory.
    /// A common use case is to push a new layer on top of the current layer stack, wait for the user to finish some task on the top layer
    /// and pop the top layer from the stack when the task is completed.
    ///
    /// The MLLayerStack has only a component for controlling the layer stack. The layers are created from the MLLayerStack via the
    /// LayerFactory.
    ///
    /// </summary>
    public class MLLayerStack : IZoomGestureReceiver
    {
        /// <summary>
        /// Called when start to fade in.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadeInStartEvent;

        /// <summary>
        /// Called while fade-in a layer.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadingInEvent;

        /// <summary>
        /// Called after a layer was faded in.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadeInEndEvent;

        /// <summary>
        /// Called when a layer starts to fade out.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadeOutStartEvent;
        /// <summary>
        /// Called while the layer is fade out.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadingOutEvent;

        /// <summary>
        /// Called after a layer was faded out.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadeOutEndEvent;
        /// <summary>
        /// Called when a layer starts to fade out and will not return.
        /// </summary>
        public event EventHandler<LayerStackArgs> LayerFadeOutNoReturn;

        /// <summary>
        /// Gets or sets the clear color. The clear color is used when erasing the render target for the bottom layer.
        /// </summary>
        /// <value>The clear color.</value>
        public Color ClearColor = Color.black;

        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();

        /// <summary>
        /// PushInternal and PopFinal call this without a null check, so it must be set before the
        /// first Push; only the screen-change handler tolerates null.
        /// </summary>
        private IRenderStrategy renderStrategy;

        /// <summary>
        /// The stack with the currently rendered layers.
        /// If a layer fade-in is in process, the new layer is valid ( stack.peek() returns the new layer )
        /// If a fade-out is started the transitioning view is not valid, in order to prevent behaviour
        /// that is expected to be the old layer and behaviour that is expected to be the new layer at the same time.
        /// </summary>
        private Stack<IMLLayer> layerStack = new Stack<IMLLayer>();

        /// <summary>
        /// Stack with all currently stacked layers.
        /// It always should look like this if a layer transitioning is triggered or finished.
        /// </summary>
        private Stack<IMLLayer> targetLayerStack = new Stack<IMLLayer>();

        /// <summary>
        /// The queue with the actions for layer fade-in or layer fade-out actions. It is possible to queue up multiple actions.
        /// </summary>
        private List<StackAction> actionList = new List<StackAction>();

        private float transitionDuration = 1.0f;

        private int antiAliasing = 1;

        /// <summary>
        /// AcquireUnityLayers never hands out indices below this value. It scans from here up to
        /// 31.
        /// </summary>
        private int unityLayerOffset = 8;

        /// <summary>
        /// Maps a Unity layer index to whether it is acquired. A missing key and false both mean
        /// free.
        /// </summary>
        private Dictionary<int, bool> unityLayerDict = new Dictionary<int, bool>();

        private IMLLayerTransition currentTransition;

        private Fader fader;

        /// <summary>
        /// At the end of a zoom gesture, a factor below this pops the top layer. A factor from here
        /// up to 1 fades the top layer back in.
        /// </summary>
        private const float zoomCloseThreshold = 0.65f;

        private IMLLayer persistentTopLayer;

        /// <summary>
        /// Non-null only while a transition runs. It holds the EventSystem that was current so it
        /// can be restored. OnZoom also reads it as a "transition in progress" flag.
        /// </summary>
        private EventSystem eventSystem = null;

        private class StackAction
        {
            /// <summary>
            /// Gets or sets the action.
            /// </summary>
            /// <value>The action.</value>
            public Action action { get; set; }

            /// <summary>
            /// Gets or sets the layer.
            /// </summary>
            /// <value>The layer.</value>
            public IMLLayer layer { get; set; }

            /// <summary>
            /// Initializes a new instance of the <see cref="Lorsavo.MagicLens.Core.MLLayerStack.MLLayerStack+StackAction"/> class.
            /// </summary>
            /// <param name="action">Action.</param>
            /// <param name="layer">Layer.</param>
            public StackAction(Action action, IMLLayer layer)
            {
                this.action = action;
                this.layer = layer;
            }

            public enum Action { PUSH, POP };
        }

        /// <summary>
        /// show layer infomation when change state
        /// </summary>
        public class LayerStackArgs : EventArgs
        {
            public IMLLayer Layer;
            public float value;

            public LayerStackArgs(IMLLayer Layer, float value)
            {
                this.Layer = Layer;
                this.value = value;
            }
        }


        /// <summary>
        /// This is can be used to overwrite the transition time.
        /// </summary>
        /// <param name="duration">Duration.</param>
        public void SetTransitionDuration(float duration)
        {
            transitionDuration = duration;
        }

        /// <summary>
        /// Defines which strategy should be used for rendering.
        /// </summary>
        /// <param name="renderStrategy">Render strategy.</param>
        public void SetRenderStrategy(IRenderStrategy renderStrategy)
        {
            this.renderStrategy = renderStrategy;
        }

        /// <summary>
        /// Sets the persistent top layer.
        /// The persistent top layer is a layer who's cameras wait until all other layer stack cameras are rendered.
        /// It can hide the layer stack or show something above the layer stack.
        /// </summary>
        /// <param name="topLayer">Top layer.</param>
        public void SetPersistentTopLayer(IMLLayer topLayer)
        {
            // Depth is one above the current top layer's highest camera depth, or 1 on an empty
            // stack. For example, a top layer with MaxCameraDepth 18 puts this layer at 19.
            // PushInternal raises it again on every later push.
            persistentTopLayer = topLayer;
            int currentMaxDepth = 0;
            if (layerStack.Count > 0)
            {
                currentMaxDepth = layerStack.Peek().MaxCameraDepth;
            }
            persistentTopLayer.SetCameraDepth(currentMaxDepth + 1);
            persistentTopLayer.EnableLayer(true);
        }

        /// <summary>
        /// Must run before the first push, because the fade callbacks that drive every transition
        /// are registered here.
        /// </summary>
        public void Initialize(IUnityProvider unityProvider, AnimationCurve animationCurve, int antiAliasing)
        {
            this.antiAliasing = antiAliasing;

            fader = Fader.Create(animationCurve, unityProvider);
            fader.FadeInEvent += FadeInEvent;
            fader.FadeOutEvent += FadeOutEvent;

            unityProvider.ScreenChangedEvent += HandleScreenChangedEvent;
        }

        /// <summary>
        /// Only layers already in the rendered stack get their cameras reset; queued pushes are not
        /// touched.
        /// </summary>
        private void HandleScreenChangedEvent(object sender, ScreenEventArgs e)
        {
            foreach (var layer in layerStack)
            {
                layer.ResetCameras();
            }
            renderStrategy?.ScreenChanged();
        }

        /// <summary>
        /// Called on every fader tick of a fade-in. Input is disabled on the first tick and
        /// re-enabled when the fade reaches NONE.
        /// </summary>
        private void FadeInEvent(object sender, FadeEventArgs e)
        {
            if (eventSystem == null)
            {
                DisableEventSystem();
            }

            // During a fade-in the incoming layer is already on top of layerStack.
            IMLLayer currentLayer = layerStack.Peek();

            currentTransition.UpdateTransition(e.FadeValue, true);

            currentLayer.OnFadingIn(e.FadeValue);

            LayerFadingInEvent?.Invoke(this, new LayerStackArgs(currentLayer, e.FadeValue));

            if (e.FadeState == FadeState.NONE)
            {
                currentTransition.TransitionEnd(true);
                // Cleared before the next queued action runs, because PushInternal and PopInternal
                // assign it again.
                currentTransition = null;

                currentLayer.OnFadeInEnd();

                LayerFadeInEndEvent?.Invoke(this, new LayerStackArgs(currentLayer, 1.0f));

                // The next queued action starts before input is re-enabled; its own first fade
                // tick disables input again.
                ExecuteNextAction();
                EnableEventSystem();
            }
        }

        /// <summary>
        /// Runs at most one queued action, oldest first. Each transition's end calls this again, so
        /// the queue drains one transition at a time.
        /// </summary>
        private void ExecuteNextAction()
        {
            if (actionList.Count > 0)
            {
                StackAction action = actionList[0];
                actionList.Remove(action);
                switch (action.action)
                {
                    case StackAction.Action.PUSH:
                        PushInternal(action.layer);
                        break;
                    case StackAction.Action.POP:
                        PopInternal(action.layer);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The outgoing layer stays on top of layerStack for the whole fade-out and is only removed
        /// by PopFinal once the fade reaches OUT.
        /// </summary>
        private void FadeOutEvent(object sender, FadeEventArgs e)
        {
            if (eventSystem == null)
            {
                DisableEventSystem();
            }

            IMLLayer currentLayer = layerStack.Peek();

            currentTransition.UpdateTransition(e.FadeValue, false);

            currentLayer.OnFadingOut(e.FadeValue);

            LayerFadingOutEvent?.Invoke(this, new LayerStackArgs(currentLayer, e.FadeValue));

            if (e.FadeState == FadeState.OUT)
            {
                PopFinal(currentLayer);
                EnableEventSystem();
            }
        }

        /// <summary>
        /// targetLayerStack changes immediately, so Peek, Count and Layers show the requested state
        /// even while the actual push waits in the queue.
        /// </summary>
        public void Push(IMLLayer layer)
        {
            // layerStack is the rendered stack, so this checks whether anything is rendered yet,
            // not whether anything was requested.
            if (layerStack.Count == 0)
            {
                //we're pushing the first layer onto the stack, let's ensure the clear color and flags are set
                if (layer.Cameras.Count >= 1)
                {
                    var cam = layer.Cameras[0];
                    cam.clearFlags = CameraClearFlags.SolidColor;
                    cam.backgroundColor = ClearColor;
                }
            }

            targetLayerStack.Push(layer);
            if (currentTransition != null)
            {
                actionList.Add(new StackAction(StackAction.Action.PUSH, layer));
                OptimizeActionList();
            }
            else
            {
                PushInternal(layer);
            }
        }

        /// <summary>
        /// The new layer's cameras go one above the layer below's highest depth; the first layer
        /// starts at 16. For example, a layer below with MaxCameraDepth 17 gives the new layer 18.
        /// The persistent top layer is then kept above the new layer.
        /// </summary>
        private void PushInternal(IMLLayer layer)
        {
            IMLLayer renderLayerBelow = null;

            if (layerStack.Count > 0)
            {
                renderLayerBelow = layerStack.Peek();
                layer.SetCameraDepth(renderLayerBelow.MaxCameraDepth + 1);
                if (persistentTopLayer != null)
                {
                    persistentTopLayer.SetCameraDepth(layer.MaxCameraDepth + 1);
                }
            }
            else
            {
                layer.SetCameraDepth(16);
            }

            if (persistentTopLayer != null)
            {
                persistentTopLayer.SetCameraDepth(layer.MaxCameraDepth + 1);
            }


            layerStack.Push(layer);

            renderStrategy.PushLayer(renderLayerBelow, layer);

            layer.EnableLayer(true);

            currentTransition = layer.Transition;

            LayerFadeInStartEvent?.Invoke(this, new LayerStackArgs(layer, 0.0f));
            layer.OnFadeInStart();


            // The fader is reset to fully out before the transition starts, so every fade-in runs
            // from 0 regardless of where the last fade stopped.
            fader.SetFaderValue(FadeState.OUT, 0.0f);
            currentTransition.TransitionStart(true);
            fader.FadeIn(transitionDuration);
        }

        /// <summary>
        /// Reads the requested stack, so a layer whose push is still queued is already reported
        /// here. Returns null when empty.
        /// </summary>
        public IMLLayer Peek()
        {
            if (targetLayerStack.Count > 0)
            {

                return targetLayerStack.Peek();
            }
            return null;
        }

        /// <summary>
        /// Count the number of layers in the stack.
        /// </summary>
        public int Count
        {
            get
            {
                return targetLayerStack.Count;
            }
        }

        /// <summary>
        /// Returns an array of all layers in the layer stack ordered from top to bottom.
        /// </summary>
        /// <value>The layers.</value>
        public IMLLayer[] Layers
        {
            get
            {
                return targetLayerStack.ToArray();
            }
        }

        /// <summary>
        /// Pop a layer from the stack.
        /// </summary>
        public void Pop(IMLLayer layer)
        {
            if (targetLayerStack.Count > 0 && targetLayerStack.Peek() == layer)
            {
                targetLayerStack.Pop();
            }
            else
            {
                Log.Error("You should not pop layers which are not on top!");
                return;
            }

            if (currentTransition != null)
            {
                actionList.Add(new StackAction(StackAction.Action.POP, layer));
                OptimizeActionList();
            }
            else
            {
                PopInternal(layer);
            }

        }

        /// <summary>
        /// Starts a fade-out from 1. The layer stays in layerStack until PopFinal runs on fade
        /// completion. The no-return notification fires at the start, before the fade begins.
        /// </summary>
        private void PopInternal(IMLLayer layer)
        {
            if (layerStack.Count > 0)
            {
                IMLLayer currentTopLayer = layerStack.Peek();

                if (currentTopLayer != layer)
                {
                    Log.Error("The top stack layer is not equal to the layer who called pop layer!!!");
                    Log.Error("oldTopLayer = " + currentTopLayer + ", toPopLayer = " + layer);

                    return;
                }

                LayerFadeOutStartEvent?.Invoke(this, new LayerStackArgs(layer, fader.FadeValue));
                layer.OnFadeOutStart();
                OnFadeOutNoReturn(layer);

                currentTransition = layer.Transition;
                fader.SetFaderValue(FadeState.NONE, 1.0f);

                currentTransition.TransitionStart(false);
                fader.FadeOut(transitionDuration);
            }
            else
            {
                Log.Error("Cannot pop layer: " + layer + " because there's nothing on the stack!");
            }
        }

        /// <summary>
        /// Pops the top layer from the stack.
        /// </summary>
        /// <returns></returns>
        public bool Pop()
        {
            if (Count <= 1)
            {
                // we don't allow to pop the bottom layer
                return false;
            }
            Pop(Peek());
            return true;
        }

        private void PopFinal(IMLLayer layer)
        {
            // Popped before the render strategy call so the layer now on top is passed as the
            // layer being revealed, or null once the stack is empty.
            layerStack.Pop();

            renderStrategy.PopLayer(layer, layerStack.Count > 0 ? layerStack.Peek() : null);

            layer.EnableLayer(false);

            currentTransition.TransitionEnd(false);

            currentTransition = null;

            layer.OnFadeOutEnd();

            LayerFadeOutEndEvent?.Invoke(this, new LayerStackArgs(layer, fader.FadeValue));

            ExecuteNextAction();
        }

        private void OnFadeOutNoReturn(IMLLayer layer)
        {
            layer.OnFadeOutNoReturn();
            LayerFadeOutNoReturn?.Invoke(this, new LayerStackArgs(layer, 0.0f));
        }

        /// <summary>
        /// Cancels a queued PUSH directly followed by a POP of the same layer, because that layer
        /// would only fade in and straight out again. For example, [PUSH A, PUSH B, POP B] becomes
        /// [PUSH A]. targetLayerStack already reflects both calls, so it stays consistent. A POP
        /// followed by a PUSH is kept.
        /// </summary>
        private void OptimizeActionList()
        {
            StackAction lastAction = null;

            for (int i = 0; i < actionList.Count; i++)
            {
                if (i > 0)
                {
                    lastAction = actionList[i - 1];
                }

                StackAction currentAction = actionList[i];

                if (lastAction != null
                    && lastAction.action == StackAction.Action.PUSH
                    && currentAction.action == StackAction.Action.POP
                    && lastAction.layer == currentAction.layer)
                {
                    actionList.Remove(lastAction);
                    actionList.Remove(currentAction);
                    lastAction = null;
                    // The scan restarts after each removal, because removing the pair can bring a
                    // new PUSH/POP pair next to each other.
                    i = 0;
                }
            }
        }

        /// <summary>
        /// Unity layers are a limited resource. Ask the MLLayerStack for the free available Unity layers.
        /// You explicitly need to release/free Unity layers after usage .
        /// This method will return null if there are not enough available Unity layers.
        /// </summary>
        /// <returns>The unity layers.</returns>
        /// <param name="unityLayerCount">Unity layer count.</param>
        public int[] AcquireUnityLayers(int unityLayerCount)
        {
            Log.Info("Aquiring Unity Layers. count = " + unityLayerCount);

            int[] layers = new int[unityLayerCount];
            int counter = 0;

            for (int i = unityLayerOffset; i < 32; i++)
            {
                bool used = false;

                if (unityLayerDict.TryGetValue(i, out used))
                {
                    if (used == false)
                    {
                        layers[counter++] = i;
                        unityLayerDict[i] = true;
                    }
                }
                else
                {
                    layers[counter++] = i;
                    unityLayerDict[i] = true;
                }

                if (counter >= unityLayerCount)
                {
                    break;
                }
            }

            // On a shortfall, everything taken in this call is marked free again before returning
            // null.
            if (counter != unityLayerCount)
            {
                for (int i = 0; i < counter; i++)
                {
                    unityLayerDict[layers[i]] = false;
                }
                Log.Error("Could not acquire enough unity layers!");
                return null;
            }
            return layers;
        }

        /// <summary>
        /// Releases the Unity layers.
        /// </summary>
        /// <param name="layers">Layers.</param>
        public void ReleaseUnityLayers(int[] layers)
        {
            Log.Info("Releasing Unity Layers");
            for (int i = 0; i < layers.Length; i++)
            {
                unityLayerDict[layers[i]] = false;
            }
        }

        /// <summary>
        /// Any layer still marked used is reported, and a non-zero count is logged as an error.
        /// </summary>
        public void LogUsedUnityLayer()
        {
            int usedLayerCount = 0;

            foreach (var entry in unityLayerDict)
            {
                if (entry.Value)
                {
                    Log.Info("Unity layer id: " + entry.Key);
                    ++usedLayerCount;
                }
            }

            if (usedLayerCount > 0)
            {
                Log.ErrorFormat("There are '{0}' unreleased Unity layers.", usedLayerCount);
            }
            else
            {
                Log.Info("All Unity layers are released.");
            }
        }

        /// <summary>
        /// Only pinch-in gestures (factor below 1) are claimed, because shrinking the top layer is
        /// what closes it.
        /// </summary>
        public bool CanConsumeZoom(ZoomEventData eventData)
        {
            return eventData.ZoomFactor < 1.0f;
        }

        /// <summary>
        /// Ignored while only the bottom layer is rendered or while a fader transition is running.
        /// Always reports the gesture as handled.
        /// </summary>
        public bool OnZoom(ZoomEventData eventData)
        {
            if (layerStack.Count <= 1 || eventSystem != null)
            {
                return true;
            }

            IMLLayer currentLayer;

            switch (eventData.State)
            {
                case GestureState.BEGIN:
                    currentLayer = layerStack.Peek();

                    LayerFadeOutStartEvent?.Invoke(this, new LayerStackArgs(currentLayer, fader.FadeValue));
                    currentLayer.OnFadeOutStart();
                    // The transition is started by hand here, not through the fader. The zoom
                    // factor then drives it directly in the default branch.
                    currentLayer.Transition.TransitionStart(false);

                    break;
                case GestureState.END:
                    if (eventData.ZoomFactor >= zoomCloseThreshold)
                    {
                        // A factor of 1 or more means the layer was released at full size, so the
                        // transition is ended as a fade-in without running the fader.
                        if (eventData.ZoomFactor >= 1f)
                        {
                            currentLayer = layerStack.Peek();
                            IMLLayerTransition layerTransition = currentLayer.Transition;
                            layerTransition.UpdateTransition(1f, false);
                            layerTransition.TransitionEnd(true);
                            currentLayer.OnFadeInEnd();

                            LayerFadeInEndEvent?.Invoke(this, new LayerStackArgs(currentLayer, 1.0f));

                            return true;
                        }

                        currentTransition = layerStack.Peek().Transition;
                        // Fades back in from the remaining shrink. For example, release at 0.8
                        // passes 0.2.
                        fader.SetFaderValue(FadeState.CUSTOMIN, 1.0f - eventData.ZoomFactor);
                        fader.FadeIn(transitionDuration);
                    }
                    else
                    {
                        // Only the requested stack is popped now. layerStack is popped in PopFinal
                        // when the fade-out below completes.
                        currentLayer = targetLayerStack.Pop();
                        OnFadeOutNoReturn(currentLayer);

                        currentTransition = layerStack.Peek().Transition;
                        // The fade-out continues from the release point. For example, release at
                        // 0.5 passes 0.5.
                        fader.SetFaderValue(FadeState.CUSTOMOUT, eventData.ZoomFactor);
                        fader.FadeOut(transitionDuration);
                    }
                    break;
                default:
                    currentLayer = layerStack.Peek();
                    currentLayer.Transition.UpdateTransition(eventData.ZoomFactor, false);
                    break;
            }
            return true;
        }

        public bool IsTopLayer(IMLLayer layer)
        {
            return layer == Peek();
        }

        /// <summary>
        /// Restores the saved system as current and clears the field, so the next transition can
        /// disable input again.
        /// </summary>
        private void EnableEventSystem()
        {
            if (eventSystem == null)
            {
                Log.Error("Try to enable the event-system but the event-system was not disabled before.");
                return;
            }
            eventSystem.enabled = true;
            EventSystem.current = eventSystem;
            eventSystem = null;
        }

        /// <summary>
        /// Whatever EventSystem is current when the transition starts is saved, so the same one is
        /// restored afterwards.
        /// </summary>
        private void DisableEventSystem()
        {
            if (eventSystem != null)
            {
                Log.Error("Try to disable the event-system but the event-system is already disabled.");
                return;
            }

            eventSystem = EventSystem.current;
            eventSystem.enabled = false;
        }
    }
}
