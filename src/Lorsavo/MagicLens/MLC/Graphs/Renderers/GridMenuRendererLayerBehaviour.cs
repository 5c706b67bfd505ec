/*
 * Holds the grid menu's serialized styles, page template, snapping scroll view, page indicator,
 * animation, background and transition, and lays a flat item list out across pooled pages. The
 * layer calls Initialise once and then SetMenuItems whenever the menu level changes, while swipes
 * between pages keep the indicator in step through the scroll view's page event.
 */
using Lorsavo.MagicLens.Core.MLLayerStack;
using Lorsavo.MagicLens.Core.UI;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.Graphs.Renderers
{
    public class GridMenuRendererLayerBehaviour : MLLayerBaseBehaviour
    {
        /// <summary>
        /// One style per item type; the layer reads these when it initializes to give grid items
        /// their icon and colour.
        /// </summary>
        [Serializable]
        public class ItemConfig
        {
            public GridMenuItemType type;
            public Sprite icon;
            public Color color;
        }

        [HeaderAttribute("Style")]
        [SerializeField]
        List<ItemConfig> itemStyles;

        public List<ItemConfig> ItemStyles { get { return itemStyles; } }

        [SerializeField]
        GridMenuPageBehaviour menuPageTemplate;

        [SerializeField]
        SnapScrollRect scrollRect;

        public int CurrentPageIndex{ get { return scrollRect.CurrentPageIndex; } }

        GridMenuObjectPool< GridMenuPageBehaviour> pagePool;

        [SerializeField]
        GridMenuPageIndicatorBehaviour pageIndicator;

        public GridMenuPageIndicatorBehaviour PageIndicator{ get { return pageIndicator; } }

        [SerializeField]
        GridMenuAnimationBehaviour animationBehaviour;

        public GridMenuAnimationBehaviour AnimationBehaviour{ get { return animationBehaviour; } }

        [SerializeField]
        Image backgroundImage;

        [SerializeField]
        ProjectionTransition transition;

        Sprite defaultBackgroundImage;

        [SerializeField]
        float backgroundAlpha = 1;

        public ProjectionTransition Transition{ get { return transition; } }

        public Image BackgroundImage{ get { return backgroundImage; } }

        public float BackgroundAlpha{ get { return backgroundAlpha; } }

        public void Initialise ()
        {
            defaultBackgroundImage = backgroundImage.sprite;
        }

        /// <summary>
        /// A null sprite restores the one captured by Initialise, so Initialise has to run first.
        /// </summary>
        public void SetBackground (Sprite image)
        {
            backgroundImage.sprite = image != null ? image : defaultBackgroundImage;
        }

        /// <summary>
        /// The pool is created on the first call, sized for that call's page count, and resized
        /// through Count afterwards. Content width is the template page width times the page count;
        /// for example, 3 pages of a 400-wide template give 1200.
        /// </summary>
        public void SetMenuItems (List< GridMenuItem> menuItems, 
            int startPage = 0)
        {
            var pageCount = GridMenuPageBehaviour.ItemCountToPageCount (menuItems.Count);
            if (pagePool == null) {
                pagePool = new GridMenuObjectPool< GridMenuPageBehaviour> (menuPageTemplate,
                    scrollRect.content, pageCount);
            }
            // Keeps the requested page among the pages that exist; for example, a request for page
            // 4 with 2 pages lands on page 1.
            startPage = Mathf.Min (startPage, pageCount - 1);
            pagePool.Count = pageCount;

            var pageTransform = menuPageTemplate.transform as RectTransform;
            var contentSize = pageTransform.sizeDelta;
            contentSize.x *= pageCount;
            scrollRect.content.sizeDelta = contentSize;

            var itemAlignment = GridMenuPageBehaviour.ItemAlignment.Flow;
            // A single page centres its items and clamps scrolling at its edges; several pages
            // flow their items and allow elastic overscroll.
            if( pageCount <= 1) {
                itemAlignment = GridMenuPageBehaviour.ItemAlignment.Centered;
                scrollRect.movementType = ScrollRect.MovementType.Clamped;
            } else {
                scrollRect.movementType = ScrollRect.MovementType.Elastic;
            }

            for (int iPage = 0; iPage < pageCount; iPage++) {
                var page = pagePool [iPage];
                page.SetMenuItems (GridMenuPageBehaviour.GetPage (menuItems, iPage));
                page.PageAlignment = itemAlignment;
            }
         
            scrollRect.Initialize (pageCount, 0);
            scrollRect.SetPage (startPage, true);

            pageIndicator.SetPageCount (pageCount);
            pageIndicator.SetSelection (startPage);

            // The indicator is shown only when there is more than one page.
            pageIndicator.gameObject.SetActive( pageCount > 1);
        }

        void Awake ()
        {
            scrollRect.PageChangedEvent += HandlePageChangedEvent;
        }

        void HandlePageChangedEvent (object sender, EventArgs e)
        {
            pageIndicator.SetSelection (scrollRect.CurrentPageIndex);
        }
    }
}
