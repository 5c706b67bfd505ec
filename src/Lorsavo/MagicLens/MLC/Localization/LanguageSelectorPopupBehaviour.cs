/*
 * Inspector-wired holder for the language selector popup layer's parts: templates for a language
 * entry and a page, the snapping scroll view, the transition, background, content root and canvas
 * scaler, and the number of flag icons per page. Each getter returns its serialized field
 * unchanged, so the values are only what the scene or prefab assigns.
 */
using UnityEngine;
using UnityEngine.UI;
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.Core.MLLayerStack;

namespace Lorsavo.MagicLens.MLC.Localization
{    
    public class LanguageSelectorPopupBehaviour : MLLayerBaseBehaviour
    {       
        [SerializeField]
        private GameObject languageTemplate = null;

        [SerializeField]
        private GameObject pageTemplate = null;

        [SerializeField]
        private SnapScrollRect scrollComponent = null;

        [SerializeField]
        private RectTransformTransition rectTransformTransition = null;

        [SerializeField]
        private Image background = null;

        [SerializeField]
        private RectTransform content = null;

        [SerializeField]
        private CanvasScaler canvasScaler = null;        
        
        /// <summary>
        /// Number of flag icons on one page. It is not checked here, so zero or negative values
        /// reach callers exactly as set.
        /// </summary>
        [SerializeField]
        private int flagIconsPerPage;        

        public Image GetBackground()
        {
            return background;
        }

        public CanvasScaler GetCanvasScaler()
        {
            return canvasScaler;
        }

        public RectTransformTransition GetTransition()
        {
            return rectTransformTransition;
        }

        public RectTransform GetContent()
        {
            return content;
        }

        public GameObject GetLanguageTemplate()
        {
            return languageTemplate;
        }

        public GameObject GetPageTemplate()
        {
            return pageTemplate;
        }

        public SnapScrollRect GetScrollComponent()
        {
            return scrollComponent;
        }

        public int GetFlagIconsPerPage()
        {
            return flagIconsPerPage;
        }
    }
}
