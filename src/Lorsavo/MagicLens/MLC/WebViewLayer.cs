/*
 * Runs as a layer in the layer stack that shows a web page over the app. InitializeLayer fills
 * injected fields, sets up a slide-in transition and initializes the web view. Show loads the
 * page, pushes a header with its other buttons hidden and pushes the layer. Because the layer
 * moves while fading, the web view's screen insets are recomputed on every fade step and after
 * each page load. The header is popped once fading out has passed the point of no return.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI.WebView;
using Lorsavo.MagicLens.MLC.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class WebViewLayer : MLLayerBase
    {
        [Inject]
        protected IMagicLensSetup setup;

        private WebViewLayerBehaviour layerBehaviour;
        private WebViewBehaviour webViewBehaviour;
        private string resourceUrl;
        private IHeaderBarController headerBarController;

        public WebViewLayer()
        {
        }

        public IWebView WebView
        {
            get
            {
                return webViewBehaviour.WebView;
            }
        }

        public BrowserType BrowserType
        {
            get
            {
                return webViewBehaviour.BrowserType;
            }
        }

        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // Fills the injected setup field, which SetupHeader depends on.
            IoCContainer.Instance.BuildUp(this);

            layerBehaviour = baseBehaviour as WebViewLayerBehaviour;
            if (layerBehaviour == null)
            {
                Log.Error("Could not cast baseBehaviour to WebViewLayerBehaviour");
            }

            RectTransformTransition rectTransition = layerBehaviour.LayerTransition;
            rectTransition.IsPositionNormalized = true;
            rectTransition.IsMoving = true;
            // With normalized positions, the layer moves from (0,2,0) to the origin while its
            // scale stays 1, so it slides in without zooming.
            rectTransition.StartPosition = new Vector3(0, 2, 0);
            rectTransition.EndPosition = Vector3.zero;
            rectTransition.StartScale = 1;
            rectTransition.EndScale = 1;

            webViewBehaviour = layerBehaviour.WebViewBehaviour;
            webViewBehaviour.Initialize();

            webViewBehaviour.WebView.LoadingFinishedEvent += HandleLoadingFinished;

            base.InitializeLayer(layerStack, baseBehaviour);
        }

        public void Show(string resourceUrl)
        {
            this.resourceUrl = resourceUrl;
            SetupHeader();
            webViewBehaviour.LoadWebView(resourceUrl);
            // Alpha 0 gives the web view a fully transparent background.
            webViewBehaviour.SetBackgroundColor(new Color(1f, 1f, 1f, 0f));

            // Pushed last, so the page and header are already in place when the layer starts
            // fading in.
            layerStack.Push(this);
        }

        public void Hide()
        {
            layerStack.Pop(this);
        }

        protected override IMLLayerTransition SetupTransition()
        {
            return layerBehaviour.LayerTransition;
        }

        protected override void SetupUnityLayers()
        {
            // The layer needs one unity layer, which is assigned to its game object and to the
            // first camera.
            unityLayers = layerStack.AcquireUnityLayers(1);
            SetupUnityLayers(Cameras[0], baseBehaviour.gameObject, unityLayers[0], true);
        }

        /// <summary>
        /// Left empty, so backgrounds requested by the layer stack have no effect on this layer.
        /// </summary>
        public override void SetBackground(Texture background, float alpha, Color color)
        {
        }

        public override void OnFadingIn(float value)
        {
            base.OnFadingIn(value);
            // Insets follow the layer's moving rect frame by frame during the transition.
            ComputeInsets();
        }

        public override void OnFadeInEnd()
        {
            base.OnFadeInEnd();
            ComputeInsets();
        }

        public override void OnFadingOut(float value)
        {
            base.OnFadingOut(value);
            ComputeInsets();
        }

        public override void OnFadeOutNoReturn()
        {
            base.OnFadeOutNoReturn();
            // The header is restored once the layer can no longer fade back in.
            ResetHeader();
        }

        private void SetupHeader()
        {
            // A header controller is acquired once per show cycle with the other buttons hidden;
            // ResetHeader clears it so the next Show acquires a fresh one.
            if (headerBarController == null)
            {
                headerBarController = setup.MagicLensApp.Header.AcquireHeaderController();
                headerBarController.HideTrackerButton();
                headerBarController.HideViewMenuButton();
                headerBarController.HideMagicLensMenuButton();
                headerBarController.HideShareButton();
            }


            setup.MagicLensApp.Header.Push(headerBarController);
        }

        private void ResetHeader()
        {
            if (headerBarController != null)
            {
                setup.MagicLensApp.Header.Pop(headerBarController);
                headerBarController = null;
            }
        }

        /// <summary>
        /// Converts the web view rect's bottom-left and top-right world corners into screen pixels
        /// and measures each inset from the canvas pixel edges, with screen y growing upward.
        /// Example: on a 1080x1920 canvas, a rect from (0,0) to (1080,1700) gives top 220 and left,
        /// bottom and right 0. Values are truncated to whole pixels.
        /// </summary>
        private void ComputeInsets()
        {
            var rt = webViewBehaviour.transform as RectTransform;
            var canvas = rt.GetComponentInParent<Canvas>();
            Vector2 canvasSize = canvas.pixelRect.size;
            var worldCorners = new Vector3[4];
            rt.GetWorldCorners(worldCorners);
            var bottomLeft = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCorners[0]);
            var topRight = RectTransformUtility.WorldToScreenPoint(canvas.worldCamera, worldCorners[2]);
            var top = (int)(canvasSize.y - topRight.y);
            var left = (int)bottomLeft.x;
            var bottom = (int)bottomLeft.y;
            var right = (int)(canvasSize.x - topRight.x);
            webViewBehaviour.SetInsets(top, left, bottom, right);
        }

        private void HandleLoadingFinished(object sender, System.EventArgs e)
        {
            Log.Debug("HandleLoadingFinished");
            // A new page gets insets matching the layer's current on-screen position.
            ComputeInsets();
        }
    }
}
