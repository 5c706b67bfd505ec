/*
 * Creates a fixed pool of layers at startup and hands them out by concrete type. Start injects
 * dependencies and initializes the shared MLLayerStack. It then clones each configured behaviour
 * and pairs the clone with a new layer of the requested type, filling one list per type.
 * AcquireLayer marks the first free layer of a type as taken and Release frees it again;
 * LogUsedLayers reports layers still taken. The UI layer sits outside the pool and becomes the
 * stack's persistent top layer, and InitRenderStrategy chooses the stack's rendering strategy.
 */
using System;
using System.Collections.Generic;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.MLC.Annotation;
using Lorsavo.MagicLens.MLC.Browser;
using Lorsavo.MagicLens.Core.UnityUtils.UnityExtensions;
using Lorsavo.MagicLens.MLC.Graphs.Renderers;
using Lorsavo.MagicLens.MLC.Localization;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UILayerBehaviour = Lorsavo.MagicLens.MLC.UI.UILayerBehaviour;

namespace Lorsavo.MagicLens.MLC
{

    public class LayerStackManager : MonoBehaviourWithLogger
    {
        /// <summary>
        /// Pool entry that pairs a layer with whether a caller currently holds it.
        /// </summary>
        private class LayerDesc
        {
            public bool isAcquired;
            public IMLLayer layer;

            public LayerDesc(IMLLayer layer, bool isAcquired)
            {
                this.layer = layer;
                this.isAcquired = isAcquired;
            }
        }

        [SerializeField]
        protected AnimationCurve animationCurve;

        [SerializeField]
        protected UILayerBehaviour uiLayerBehaviour;

        [SerializeField]
        protected MainMenuLayerBehaviour mainMenuBehaviour;

        [SerializeField]
        protected TreeRendererLayerBehaviour treeRendererBehaviour;

        [SerializeField]
        protected GridMenuRendererLayerBehaviour gridMenuRendererBehaviour;

        [SerializeField]
        protected VRSceneBehaviour vrSceneBehaviour;

        [SerializeField]
        protected ARSceneBehaviour arSceneBehaviour;

        [SerializeField]
        protected SlideshowBehaviour slideShowBehaviour;

        [SerializeField]
        protected AnnotationLayerBehaviour annotationLayerBehaviour;

        [SerializeField]
        protected FileBrowserBehaviour fileBrowserBehaviour;

        [SerializeField]
        protected LanguageSelectorPopupBehaviour languageSelectPopupBehaviour;

        [SerializeField]
        protected TrackerAlignmentLayerBehaviour trackerAlignmentLayerBehaviour;

        [SerializeField]
        protected WebViewLayerBehaviour webViewLayerBehaviour;

        /// <summary>
        /// Keyed by the exact type passed to CreateLayer, so lookups with a base class or interface
        /// type find nothing.
        /// </summary>
        private readonly Dictionary<Type, List<LayerDesc>> layerDict = new Dictionary<Type, List<LayerDesc>>();

        [SerializeField]
        protected float transitionDuration = 1f;

        [SerializeField]
        protected int windowsAntiAliasing = 1;

        [Inject]
        protected IUnityProvider unityProvider;

        private MLLayerStack layerStack = new MLLayerStack();

        public MLLayerStack LayerStack
        {
            get { return layerStack; }
        }

        public void Start()
        {
            // Injection has to come first because unityProvider is passed to the stack just below.
            IoCContainer.Instance.BuildUp(this);

            var antiAliasing = 1;

            layerStack.Initialize(unityProvider, animationCurve, antiAliasing);
            layerStack.SetTransitionDuration(transitionDuration);

            // prepare layers
            CreateLayer<MainMenuLayer>(mainMenuBehaviour);
            CreateLayer<TreeRendererLayer>(treeRendererBehaviour);

            // Types that are needed several times at once get several instances: two grid menus,
            // three VR scenes and two slideshows. The rest get one each.
            CreateLayer<GridMenuRendererLayer>(gridMenuRendererBehaviour);
            CreateLayer<GridMenuRendererLayer>(gridMenuRendererBehaviour);

            for (var i = 0; i < 3; i++)
            {
                CreateLayer<VRSceneLayer>(vrSceneBehaviour);
            }

            CreateLayer<ARSceneLayer>(arSceneBehaviour);

            CreateLayer<SlideshowLayer>(slideShowBehaviour);
            CreateLayer<SlideshowLayer>(slideShowBehaviour);

            CreateLayer<AnnotationLayer>(annotationLayerBehaviour);
            CreateLayer<FileBrowserLayer>(fileBrowserBehaviour);

            CreateLayer<TrackerAlignmentLayer>(trackerAlignmentLayerBehaviour);

            CreateLayer<LanguageSelectorPopupLayer>(languageSelectPopupBehaviour);

            CreateLayer<WebViewLayer>(webViewLayerBehaviour);
        }

        public void InitRenderStrategy(RenderStrategyType renderStrategyType)
        {
            IRenderStrategy renderStrategy;

            switch (renderStrategyType)
            {
                case RenderStrategyType.SimpleForward:
                {
                    renderStrategy = new SimpleForwardRenderStrategy();
                    break;
                }
                case RenderStrategyType.StaticBackground:
                {
                    // wir benutzen die static background strategy
                    renderStrategy = new StaticBackgroundRenderStrategy(unityProvider);
                    break;
                }
                case RenderStrategyType.StaticBlurBackground:
                {
                    renderStrategy = new StaticBlurBackgroundRenderStrategy(unityProvider);
                    break;
                }
                // Values without a case fall back to the static background strategy.
                default:
                {
                    renderStrategy = new StaticBackgroundRenderStrategy(unityProvider);
                    break;
                }
            }

            // The strategy is initialized before the stack receives it.
            renderStrategy.Initialize();

            layerStack.SetRenderStrategy(renderStrategy);
        }

        private void CreateLayer<T>(MLLayerBaseBehaviour behaviour) where T : MLLayerBase, new()
        {
            try
            {
                // The list is created before the layer is built. If construction throws, the type
                // still has an entry, possibly empty, and AcquireLayer then logs that no layer
                // could be acquired.
                var list = GetOrCreateList(typeof(T));

                var layer = new T();
                // Each layer gets its own clone of the behaviour, so layers of the same type do
                // not share cameras or game objects.
                var instantiatedBehaviour = Instantiate(behaviour);

                layer.InitializeLayer(layerStack, instantiatedBehaviour);

                list.Add(new LayerDesc(layer, false));
            }
            catch (Exception e)
            {
                // Failures are logged and swallowed so the remaining layers are still created.
                Log.Error("Error creating layer: " + typeof(T), e);
            }
        }

        private List<LayerDesc> GetOrCreateList(Type type)
        {
            List<LayerDesc> list = null;

            if (! layerDict.ContainsKey(type))
            {
                list = new List<LayerDesc>();
                layerDict[type] = list;
            }
            else
                list = layerDict[type];

            return list;
        }

        public T AcquireLayer<T>() where T : IMLLayer
        {
            // Returns default(T), which is null for reference types, when the type was never
            // registered or every instance is taken. Callers must check the result.
            if (! layerDict.ContainsKey(typeof(T)))
            {
                Log.Error("There is now layer available for type " + typeof(T));
                return default(T);
            }

            var list = layerDict[typeof(T)];

            // Scans in creation order and takes the first free entry.
            foreach (var desc in list)
            {
                if (! desc.isAcquired)
                {
                    desc.isAcquired = true;
                    return (T) desc.layer;
                }
            }

            Log.Error("Could not acquire a layer for type: " + typeof(T));
            return default(T);
        }

        public void Release<T>(T layer) where T : class, IMLLayer
        {
            // T comes from the static type at the call site and must match the type used to
            // acquire the layer. The layer is found by reference, and a layer that is not found or
            // not acquired leaves the pool unchanged.
            if (! layerDict.ContainsKey(typeof(T)))
            {
                Log.Error("There is no layer available for type " + typeof(T));
                return;
            }

            var list = layerDict[typeof(T)];

            foreach (var desc in list)
            {
                if (layer == desc.layer && desc.isAcquired)
                {
                    desc.isAcquired = false;
                }
            }
        }

        public void SetupUILayer(MLLayerBase uiLayer)
        {
            // The UI layer is supplied by the caller and is not pooled; only its behaviour is
            // cloned here.
            var behaviour = Instantiate(uiLayerBehaviour);

            uiLayer.InitializeLayer(layerStack, behaviour);

            layerStack.SetPersistentTopLayer(uiLayer);
        }

        public bool IsTopLayer(IMLLayer layer)
        {
            return layerStack.IsTopLayer(layer);
        }

        public void LogUsedLayers()
        {
            // Counts acquired entries across all types and logs each one's type. It reports an
            // error with the count when any remain.
            var usedLayers = 0;

            foreach (var keyValuePair in layerDict)
            {
                foreach (var layerDesc in keyValuePair.Value)
                {
                    if (layerDesc.isAcquired)
                    {
                        Log.Info("Layer-Type: " + layerDesc.layer.GetType());
                        usedLayers++;
                    }
                }
            }

            if (usedLayers > 0)
                Log.ErrorFormat("There are '{0}' unreleased layers.", usedLayers);
            else
                Log.Info("All layers are released.");
        }
    }

}
