/*
 * Opens the language selector popup layer and ties its closing to a history stack. Show acquires
 * the layer once and keeps it, fills it with languages, places it by the app menu's language menu
 * transform and pushes the hide action. When the layer finishes fading out, that action is popped
 * only if it is still on top. Initialize must run before Show, because Show reads the menu from
 * the app.
 */
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.Logger;
using Lorsavo.MagicLens.Core.MLLayerStack;
using UnityEngine;

namespace Lorsavo.MagicLens.MLC.Localization
{    
    public class LanguageSelectorPopupController
    {
        private LayerStackManager layerStackManager;
        private LanguageSelectorPopupLayer languageSelectorPopupLayer;
        private ILocalizationManager localizationManager;
        private MagicLensApp magicLensApp;
        private HistoryStack historyStack;

        /// <summary>
        /// One shared hide action is pushed on every Show; HandleFadeOutEnd compares it by
        /// reference with the top of the stack.
        /// </summary>
        private ActionHideLayer hideAction;

        public LanguageSelectorPopupController(LayerStackManager layerStackManager, 
            ILocalizationManager localizationManager,
            HistoryStack historyStack)
        {
            this.layerStackManager = layerStackManager;
            this.localizationManager = localizationManager;
            this.historyStack = historyStack;            
            hideAction = new ActionHideLayer(layerStackManager);
        }

        public void Initialize(MagicLensApp magicLensApp)
        {
            this.magicLensApp = magicLensApp;
        }

        public void Show()
        {
            if (languageSelectorPopupLayer == null)
            {   
                languageSelectorPopupLayer = layerStackManager.AcquireLayer<LanguageSelectorPopupLayer>();
                languageSelectorPopupLayer.FadeOutEndEvent += HandleFadeOutEnd;
            }
            
            languageSelectorPopupLayer.SetupLanguages(localizationManager);
            RectTransform languageMenuTransform = magicLensApp.Menu.LanguageMenuTransform;
            Canvas canvas = languageMenuTransform.GetComponentInParent<Canvas>();
            // Converts the world position into the canvas's local space. Only its direction
            // reaches Show, because normalized makes it unit length, and a zero vector stays zero.
            Vector3 position = canvas.transform.InverseTransformPoint(languageMenuTransform.position);
            languageSelectorPopupLayer.Show(position.normalized);
            historyStack.Push(hideAction);
        }

        private void HandleFadeOutEnd(object sender, MLLayerStack.LayerStackArgs e)
        {
            if (historyStack.Peek() == hideAction)
            {
                historyStack.Pop();
            }
        }

        private static readonly ILogger Log = LoggerFactory.GetLoggerForClass();
    }    
}
