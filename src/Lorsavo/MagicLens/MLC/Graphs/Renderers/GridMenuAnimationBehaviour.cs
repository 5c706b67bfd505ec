/*
 * Animates a switch between two grid menu pages. A start page shows the source items, and an end
 * page grows out of a chosen item's position, or out of the start page's own position, while alpha
 * curves fade both pages' graphics. SetPageItems fills both pages, then FadeIn or FadeOut runs a
 * Fader whose events sample the curves at every step. When the fader settles, the real content is
 * shown again and both animation pages are hidden. Awake must run before any fade, because it
 * creates the fader and caches the graphics.
 */
using Lorsavo.MagicLens.Core;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuAnimationBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Item index that means no source item: the end page then grows from the start page's own
        /// position instead of from an item.
        /// </summary>
        public const int AnimationStartCenter = -1;

        private IUnityProvider unityProvider;

        [SerializeField]
        private GridMenuPageBehaviour startPage;
        [SerializeField]
        private GridMenuPageBehaviour endPage;
        [SerializeField]
        private Transform content;

        [SerializeField]
        private AnimationCurve positionCurve;
        [SerializeField]
        private AnimationCurve scaleCurve;
        [SerializeField]
        private AnimationCurve alphaCurveStart;
        [SerializeField]
        private AnimationCurve alphaCurveEnd;

        [SerializeField]
        private float transitionSpeed = 0.5f;

        private Graphic[] startPageGraphics;
        private Graphic[] endPageGraphics;
        private List<Graphic> contentGraphics;

        private Vector3 startPosition;
        private Vector3 endPosition;

        private int itemIndex;

        private Fader fader;
        private Coroutine coroutine;

        public IUnityProvider UnityProvider
        {
            get
            {
                if (unityProvider == null)
                {
                    unityProvider = IoCContainer.Instance.Resolve<IUnityProvider>();
                }
                return unityProvider;
            }
        }

        /// <summary>
        /// Splits the global sourceItemIndex into a page and a slot on that page. With six items
        /// per page, index 8 gives page 1 and slot 8 - 6 = 2. A negative index keeps page 0 and
        /// AnimationStartCenter. targetPageIndex is used as given.
        /// </summary>
        public void SetPageItems(List<GridMenuItem> sourceItems, List<GridMenuItem> targetItems, int sourceItemIndex, int targetPageIndex)
        {
            int page = 0;
            this.itemIndex = AnimationStartCenter;
            if (sourceItemIndex >= 0)
            {
                page = GridMenuPageBehaviour.ItemIndexToPageIndex(sourceItemIndex);
                this.itemIndex = sourceItemIndex - page * GridMenuPageBehaviour.MaxItemCount;
            }

            this.startPage.SetMenuItems(GridMenuPageBehaviour.GetPage(sourceItems, page));
            this.startPage.PageAlignment = GridMenuPageBehaviour.GetPageAlignment(sourceItems.Count);

            this.endPage.SetMenuItems(GridMenuPageBehaviour.GetPage(targetItems, targetPageIndex));
            this.endPage.PageAlignment = GridMenuPageBehaviour.GetPageAlignment(targetItems.Count);
        }

        /// <summary>
        /// Puts the fader in the faded-out state at value 0 before fading in; FadeOut mirrors this,
        /// starting from the faded-in state at value 1.
        /// </summary>
        public void FadeIn()
        {
            this.PrepareFade();
            fader.SetFaderValue(FadeState.FadedOut, 0);
            fader.FadeIn(transitionSpeed);
        }

        public void FadeOut()
        {
            this.PrepareFade();
            this.fader.SetFaderValue(FadeState.FadedIn, 1);
            fader.FadeOut(transitionSpeed);
        }

        /// <summary>
        /// Hides the real content and shows both animation pages fully transparent until the first
        /// fader step applies the curve alphas.
        /// </summary>
        private void PrepareFade()
        {
            this.content.gameObject.SetActive(false);
            this.startPage.gameObject.SetActive(true);
            this.endPage.gameObject.SetActive(true);

            UpdateAlpha(this.startPageGraphics, 0.0f);
            UpdateAlpha(this.endPageGraphics, 0.0f);
        }

        /// <summary>
        /// Positions are re-read from the start page on every step, so the end page follows the
        /// start page if it moves. At t, the end page sits at the curve-weighted point between the
        /// item and the start page, and it scales from zero to one along scaleCurve.
        /// </summary>
        void UpdateAnimation(float t)
        {
            // update start and end positions
            this.endPosition = this.startPage.transform.position;
            this.startPosition = this.itemIndex >= 0 ? this.startPage.GetMenuItemBehaviour(this.itemIndex).transform.position : this.endPosition;

            Vector3 minimalScale = Vector3.zero;
            Vector3 maximalScale = Vector3.one;

            // update transform
            this.endPage.transform.position = LerpCustom(this.startPosition, this.endPosition, this.positionCurve.Evaluate(t));
            this.endPage.transform.localScale = LerpCustom(minimalScale, maximalScale, this.scaleCurve.Evaluate(t));

            // update alpha
            float alpha = this.alphaCurveStart.Evaluate(t);
            UpdateAlpha(this.startPageGraphics, alpha);

            alpha = this.alphaCurveEnd.Evaluate(t);
            UpdateAlpha(this.endPageGraphics, alpha);
        }

        /// <summary>
        /// Fixes both pages at six slots and turns off tapping on each one, so taps on the
        /// animation copies run no item action. Graphics are cached with inactive children
        /// included, for UpdateAlpha.
        /// </summary>
        void Awake()
        {
            int itemCount = GridMenuPageBehaviour.MaxItemCount;
            startPage.ItemCount = itemCount;
            endPage.ItemCount = itemCount;

            for (int i = 0; i < itemCount; i++)
            {
                startPage.GetMenuItemBehaviour(i).Interactable = false;
                endPage.GetMenuItemBehaviour(i).Interactable = false;
            }

            this.startPageGraphics = this.startPage.GetComponentsInChildren<Graphic>(true);
            this.endPageGraphics = this.endPage.GetComponentsInChildren<Graphic>(true);

            this.fader = Fader.Create(this.UnityProvider);
            this.fader.FadeInEvent += HandleFadeEvent;
            this.fader.FadeOutEvent += HandleFadeEvent;
        }

        /// <summary>
        /// Both fader events share this handler. The in-progress states advance the animation with
        /// the fader value, and either settled state ends it by restoring the content.
        /// </summary>
        void HandleFadeEvent(object sender, FadeEventArgs e)
        {
            switch (e.FadeState)
            {
                case FadeState.FadingIn:
                case FadeState.FadingOut:
                    this.UpdateAnimation(e.FadeValue);
                    break;
                case FadeState.FadedIn:
                case FadeState.FadedOut:

                    if (this.contentGraphics == null)
                    {
                        this.contentGraphics = new List<Graphic>();
                    }

                    // Refills the reused list with every Graphic under content, inactive ones
                    // included, and clears cull on each renderer before content is reactivated.
                    this.content.GetComponentsInChildren<Graphic>(true, this.contentGraphics);
                    for (int i = 0; i < this.contentGraphics.Count; i++)
                    {
                        this.contentGraphics[i].canvasRenderer.cull = false;
                    }

                    this.content.gameObject.SetActive(true);
                    this.startPage.gameObject.SetActive(false);
                    this.endPage.gameObject.SetActive(false);
                    break;
            }
        }

        /// <summary>
        /// Replaces only alpha and keeps each graphic's RGB; a null array, as before Awake has
        /// cached it, is skipped.
        /// </summary>
        static void UpdateAlpha(Graphic[] graphics, float alpha)
        {
            if (graphics == null) return;

            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic graphic = graphics[i];
                Color c = graphic.color;
                c.a = alpha;
                graphic.color = c;
            }
        }

        /// <summary>
        /// Unlike Vector3.Lerp, this does not clamp t, so curve values outside [0,1] overshoot; for
        /// example, t = 1.2 gives 1.2b - 0.2a.
        /// </summary>
        static Vector3 LerpCustom(Vector3 a, Vector3 b, float t)
        {
            return a * (1.0f - t) + (b * t);
        }
    }
}
