/*
 * Unity component for the web view layer that exposes its inspector-assigned background image, web
 * view behaviour and transition through read-only properties; WebViewLayer reads the last two when
 * it initializes.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI.WebView;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC
{
    public class WebViewLayerBehaviour : MLLayerBaseBehaviour
    {
        [SerializeField]
        private Image background;

        [SerializeField]
        private WebViewBehaviour webViewBehaviour;

        /// <summary>
        /// WebViewLayer overwrites this transition's positions and scales during initialization, so
        /// inspector values for those are replaced at runtime.
        /// </summary>
        [SerializeField]
        private RectTransformTransition layerTransition;

        public WebViewLayerBehaviour()
        {
        }

        public Image BackgroundImage
        {
            get
            {
                return background;
            }
        }

        public WebViewBehaviour WebViewBehaviour
        {
            get
            {
                return webViewBehaviour;
            }
        }

        public RectTransformTransition LayerTransition
        {
            get
            {
                return layerTransition;
            }
        }
    }
}
