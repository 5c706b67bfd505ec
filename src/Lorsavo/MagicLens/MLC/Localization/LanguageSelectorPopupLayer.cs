/*
 * Builds a paged popup of language buttons from the app's language list and shows it on the layer
 * stack with a slide-in transition plus its own header and footer bars. Clicking a language hides
 * the popup and sets that language. Pages are cloned from a template under the content rect; each
 * new page raises pageCount, resizes the content and re-initialises the snap scroll rect and the
 * footer. currentPage marks where the next language item goes and which page is showing, and
 * scroll events and footer clicks keep the scroll position, footer icon and currentPage in step.
 * The footer and header are acquired in Show and released at fade-out no-return, while the pages
 * are destroyed at fade-out end.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.Localization;
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI;
using Lorsavo.MagicLens.MLC.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Localization
{
    public class LanguageSelectorPopupLayer : MLLayerBase
    {
        /// <summary>
        /// The "languageCode" token is replaced with each language's code, so code "de" loads
        /// images/flags/flag_de.png.
        /// </summary>
        private const string PATH = "images/flags/flag_languageCode.png";

        private LanguageSelectorPopupBehaviour behaviour;
        private IFooterBarController footerBarController;
        private IHeaderBarController headerBarController;
        private RectTransform currentPage;

        /// <summary>
        /// Counts the pages created since the last Clear; it drives the content width, the scroll
        /// page count and the footer icon count.
        /// </summary>
        private int pageCount;

        private Material backgroundMaterial;

        [Inject] protected IMagicLensSetup setup;
        [Inject] protected Lorsavo.MagicLens.Core.Repository.IRepository repository;

        public LanguageSelectorPopupLayer() : base()
        {
        }

        private SnapScrollRect ScrollComponent
        {
            get { return behaviour.GetScrollComponent(); }
        }

        public override void InitializeLayer(MLLayerStack layerStack, MLLayerBaseBehaviour baseBehaviour)
        {
            // baseBehaviour must be a LanguageSelectorPopupBehaviour. With any other type the
            // as-cast leaves behaviour null, and the ScrollComponent access on the next line
            // fails.
            IoCContainer.Instance.BuildUp(this);
            this.behaviour = baseBehaviour as LanguageSelectorPopupBehaviour;

            // The handler is subscribed once per initialisation. Clear then removes any pages
            // already sitting in the content.
            ScrollComponent.PageChangedEvent += HandlePageChanged;
            Clear();

            base.InitializeLayer(layerStack, baseBehaviour);
        }

        /// <summary>
        /// The transition slides from startPosition, in normalised coordinates, to the centre;
        /// OnFadeInEnd later zeroes both positions.
        /// </summary>
        public void Show(Vector3 startPosition)
        {
            var transition = behaviour.GetTransition();
            transition.StartPosition = startPosition;
            transition.EndPosition = Vector3.zero;
            transition.IsPositionNormalized = true;
            transition.IsMoving = true;

            // Each showing starts with currentPage on the first page if pages exist; with no
            // pages, currentPage is left unchanged.
            if (behaviour.GetContent().childCount > 0)
            {
                this.currentPage = behaviour.GetContent().GetChild(0) as RectTransform;
            }

            SetupFooter();
            SetupHeader();
            layerStack.Push(this);
        }

        private void Hide()
        {
            layerStack.Pop(this);
        }

        public void SetupLanguages(ILocalizationManager localizationManager)
        {
            // Items fill pages in order, and a new page is made when there is none or the current
            // one already holds GetFlagIconsPerPage items. For example, 7 languages at 3 per page
            // give pages of 3, 3 and 1 items, with pageCount 3. Items are appended to existing
            // pages, so a second call without Clear adds every language again.
            for (int i = 0; i < setup.MagicLensApp.Languages.Count; i++)
            {
                if (currentPage == null || currentPage.childCount == behaviour.GetFlagIconsPerPage())
                {
                    currentPage = this.CreatePage();
                }

                CreateLanguage(setup.MagicLensApp.Languages[i], currentPage, localizationManager);
            }
        }

        private void CreateLanguage(Language language, RectTransform parent, ILocalizationManager localizationManager)
        {
            RectTransform languageItemTransform = InstantiateTemplate(behaviour.GetLanguageTemplate(), parent);
            LanguageItem languageItem = languageItemTransform.gameObject.GetComponent<LanguageItem>();

            languageItem.Label.text = language.Label;
            // The closure captures this call's language, so each button sets its own code after
            // hiding the popup.
            languageItem.Button.onClick.AddListener(() =>
            {
                Hide();
                localizationManager.SetLanguage(language.Code);
            });

            // The flag sprite loads asynchronously, so the label and button work before the icon
            // arrives. On failure, the error is logged and the icon keeps the template's sprite.
            repository.LoadSprite(PATH.Replace("languageCode", language.Code)).Then(
                (sprite) =>
                {
                    languageItem.Icon.sprite = sprite;
                    return sprite;
                }).Catch((ex) =>
                {
                    Debug.LogError("could not load sprite:" + ex);
                });
        }

        private RectTransform CreatePage()
        {
            var pageTransform = InstantiateTemplate(behaviour.GetPageTemplate(), behaviour.GetContent());
            // pageCount += 1 increments the field first, and SetPageCount then stores that same
            // value and recalculates the layout.
            SetPageCount(pageCount += 1);
            return pageTransform;
        }

        private void SetPageCount(int pageCount)
        {
            this.pageCount = pageCount;
            AdjustContentSize();

            // The scroll rect is re-initialised with the new count on every added page. The footer
            // is only updated once acquired, and otherwise SetupFooter initialises it on Show.
            ScrollComponent.Initialize(pageCount, 0);
            if (footerBarController != null)
            {
                this.footerBarController.Initialize(pageCount);
            }
        }

        private void AdjustContentSize()
        {
            var content = behaviour.GetContent();
            var layout = content.GetComponent<GridLayoutGroup>();

            // Pages sit in a single row. For example, cells 600 wide, spacing 20, horizontal
            // padding 40 and 3 pages give 600*3 + 2*20 + 40 = 1880. The height is one cell plus
            // vertical padding.
            var width = layout.cellSize.x * pageCount + (pageCount - 1) * layout.spacing.x + layout.padding.horizontal;
            var height = layout.cellSize.y + layout.padding.vertical;

            content.sizeDelta = new Vector2(width, height);
        }

        private RectTransform InstantiateTemplate(GameObject template, RectTransform parent = null)
        {
            var instance = UnityEngine.Object.Instantiate(template);
            if (parent != null)
            {
                // SetParent keeps the world position by default, so the local position and scale
                // are reset afterwards to sit the clone at the parent's origin at unit scale.
                instance.transform.SetParent(parent);
            }
            instance.transform.localPosition = Vector3.zero;
            instance.transform.localScale = Vector3.one;
            instance.SetActive(true);

            return instance.transform as RectTransform;
        }

        private void SetupFooter()
        {
            // The controller is acquired and its events subscribed only once per showing cycle,
            // but it is pushed and re-initialised with the current pageCount on every Show.
            if (footerBarController == null)
            {
                footerBarController = setup.MagicLensApp.Footer.AcquireFooterController();

                footerBarController.FirstPageClickedEvent += HandleFirstPageClicked;
                footerBarController.LastPageClickedEvent += HandleLastPageClicked;
                footerBarController.IconClickedEvent += HandleIconClicked;
            }

            setup.MagicLensApp.Footer.Push(footerBarController);
            footerBarController.Initialize(pageCount);
            footerBarController.Show();
        }

        private void SetupHeader()
        {
            // The tracker, view-menu and main-menu buttons are hidden only when a new header
            // controller is acquired.
            if (headerBarController == null)
            {
                headerBarController = setup.MagicLensApp.Header.AcquireHeaderController();
                headerBarController.HideTrackerButton();
                headerBarController.HideViewMenuButton();
                headerBarController.HideMagicLensMenuButton();
            }

            setup.MagicLensApp.Header.Push(headerBarController);
        }

        private void ResetFooter()
        {
            if (footerBarController != null)
            {
                setup.MagicLensApp.Footer.Pop(footerBarController);

                footerBarController.FirstPageClickedEvent -= HandleFirstPageClicked;
                footerBarController.LastPageClickedEvent -= HandleLastPageClicked;
                footerBarController.IconClickedEvent -= HandleIconClicked;
                // Nulling the field after popping and unsubscribing makes the next Show acquire
                // and subscribe a fresh controller.
                footerBarController = null;
            }
        }

        private void ResetHeader()
        {
            if (headerBarController != null)
            {
                setup.MagicLensApp.Header.Pop(headerBarController);
                headerBarController = null;
            }
        }

        public void Clear()
        {
            // Object.Destroy is deferred to the end of the frame, so the content still reports
            // these children until then. The scroll rect and content size are not reset here; they
            // are recomputed when the next page is created.
            foreach (RectTransform t in behaviour.GetContent())
            {
                GameObject.Destroy(t.gameObject);
            }

            pageCount = 0;
            currentPage = null;
        }

        private void HandlePageChanged(object sender, EventArgs e)
        {
            // Scroll page changes are ignored while no footer is acquired, that is, outside a Show
            // cycle.
            if (footerBarController == null)
            {
                return;
            }

            footerBarController.ScrollToIcon(ScrollComponent.CurrentPageIndex);
            // currentPage follows the visible page, which is the child at the scroll index.
            currentPage = behaviour.GetContent().GetChild(ScrollComponent.CurrentPageIndex) as RectTransform;
        }

        private void HandleIconClicked(object sender, IconEventArgs e)
        {
            ScrollComponent.ScrollToPage(e.IconIndex);
            currentPage = behaviour.GetContent().GetChild(e.IconIndex) as RectTransform;
        }

        private void HandleFirstPageClicked(object sender, EventArgs e)
        {
            ScrollComponent.ScrollToPage(0);
            currentPage = behaviour.GetContent().GetChild(0) as RectTransform;
        }

        private void HandleLastPageClicked(object sender, EventArgs e)
        {
            // The last page index is pageCount - 1, and currentPage is taken as the content's last
            // child.
            ScrollComponent.ScrollToPage(pageCount - 1);

            var content = behaviour.GetContent();
            currentPage = content.GetChild(content.childCount - 1) as RectTransform;
        }

        protected override IMLLayerTransition SetupTransition()
        {
            return behaviour.GetTransition();
        }

        protected override void SetupUnityLayers()
        {
            // One Unity layer is acquired, and the first camera is set up to render the
            // behaviour's GameObject on it.
            this.unityLayers = layerStack.AcquireUnityLayers(1);
            SetupUnityLayers(Cameras[0], baseBehaviour.gameObject, unityLayers[0], true);
        }

        public override void ResetCameras()
        {
            // In portrait (height > width) the canvas scales to match width (0); otherwise it
            // matches height (1).
            behaviour.GetCanvasScaler().matchWidthOrHeight = UnityEngine.Screen.height > UnityEngine.Screen.width ? 0f : 1f;
            base.ResetCameras();
        }

        public override void SetBackground(Texture background, float alpha, Color color)
        {
            Image image = behaviour.GetBackground();
            if (backgroundMaterial == null)
            {
                // The background material is copied once and reused, so setting its texture and
                // mix does not change the shared material asset.
                backgroundMaterial = UnityEngine.Object.Instantiate(behaviour.GetBackground().material);
                behaviour.GetBackground().material = backgroundMaterial;
            }

            backgroundMaterial.SetTexture("_BackgroundTex", background);
            backgroundMaterial.SetFloat("_Mix", alpha);

            behaviour.GetBackground().color = color;
        }

        public override void OnFadeInEnd()
        {
            base.OnFadeInEnd();

            var transition = behaviour.GetTransition();
            // Once the popup has arrived, the slide offset is cleared; Show sets a new start
            // position next time.
            transition.StartPosition = Vector3.zero;
            transition.EndPosition = Vector3.zero;
        }

        public override void OnFadeOutNoReturn()
        {
            base.OnFadeOutNoReturn();

            // The footer and header are released as soon as fade-out can no longer be reversed,
            // before the fade finishes.
            ResetFooter();
            ResetHeader();
        }

        public override void OnFadeOutEnd()
        {
            base.OnFadeOutEnd();
            // Pages are destroyed after fading out, so a later Show finds none unless
            // SetupLanguages runs again.
            Clear();
        }
    }
}
