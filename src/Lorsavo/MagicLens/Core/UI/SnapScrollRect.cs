/*
 * Turns a page index into a horizontal normalized position: page i sits i page widths into the
 * part of the content hidden beyond the viewport. Initialize and SetPage move there at once or
 * start a timed snap, which LateUpdate advances with unscaled time before the base update runs.
 * Releasing a drag picks the page nearest the current position and snaps to it. PageChangedEvent
 * fires on every index change, and PageChangedWithGestureEvent also fires when a drag caused the
 * change.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.Core.UI
{
    /// <summary>
    /// A horizontal ScrollRect whose content is cut into pages of equal width. Releasing a drag snaps to the nearest
    /// page; pages can be set at once or scrolled to.
    /// </summary>
    public class SnapScrollRect : ScrollRect
    {
        #region Fields

        /// <summary>
        /// The snap length in seconds. Zero or less makes LateUpdate jump to the target in one
        /// frame.
        /// </summary>
        [SerializeField]
        private float snapDuration = 0.25f;

        /// <summary>
        /// Initialize keeps this at one or more, so the page width division and the clamp's upper
        /// bound stay valid.
        /// </summary>
        private int pageCount = 1;
        private bool isInteractive = true;
        private bool isSnapping;
        /// <summary>
        /// These hold the snap's start and end normalized positions and the unscaled seconds since
        /// it began.
        /// </summary>
        private float snapStart;
        private float snapTarget;
        private float snapTime;

        #endregion

        #region Events and properties

        /// <summary>
        /// Raised whenever the current page changes.
        /// </summary>
        public event EventHandler PageChangedEvent;

        /// <summary>
        /// Raised when the current page changed because a drag was released.
        /// </summary>
        public event EventHandler PageChangedWithGestureEvent;

        public int CurrentPageIndex { get; private set; }

        /// <summary>
        /// Whether drags move the pages.
        /// </summary>
        public bool IsInteractive
        {
            get { return isInteractive; }
            set { isInteractive = value; }
        }

        #endregion

        #region Pages

        public void Initialize(int pageCount, int startPage)
        {
            this.pageCount = Mathf.Max(1, pageCount);
            // Set directly rather than through ChangePage, so Initialize raises no
            // PageChangedEvent.
            CurrentPageIndex = Mathf.Clamp(startPage, 0, this.pageCount - 1);
            MoveToPage(true);
        }

        public void SetPage(int index, bool immediate)
        {
            ChangePage(index);
            MoveToPage(immediate);
        }

        public void ScrollToPage(int index)
        {
            SetPage(index, false);
        }

        private void ChangePage(int index)
        {
            // Out-of-range indexes clamp to the first or last page. An unchanged index raises no
            // event, but SetPage still moves to it.
            index = Mathf.Clamp(index, 0, pageCount - 1);
            if (index == CurrentPageIndex)
            {
                return;
            }

            CurrentPageIndex = index;
            EventHandler handler = PageChangedEvent;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void MoveToPage(bool immediate)
        {
            // For example, with content 3000 wide, a view 1000 wide and 3 pages, each page is 1000
            // wide and 2000 is hidden, so page 1 maps to 0.5 and page 2 to 1.0. The Max guards
            // content no wider than the view.
            float target = PageWidth() * CurrentPageIndex / Mathf.Max(HiddenWidth(), 1f);
            target = Mathf.Clamp01(target);
            if (immediate)
            {
                isSnapping = false;
                horizontalNormalizedPosition = target;
                return;
            }

            // Stopping the base ScrollRect's inertia keeps its leftover velocity from moving the
            // content during the snap.
            StopMovement();
            isSnapping = true;
            snapStart = horizontalNormalizedPosition;
            snapTarget = target;
            snapTime = 0f;
        }

        private int NearestPage()
        {
            // Reverses MoveToPage's mapping. With the widths above, position 0.7 gives offset
            // 1400, which rounds to page 1.
            float offset = horizontalNormalizedPosition * HiddenWidth();
            return Mathf.Clamp(Mathf.RoundToInt(offset / Mathf.Max(PageWidth(), 1f)), 0, pageCount - 1);
        }

        private float PageWidth()
        {
            // Without content this is zero, so MoveToPage targets 0 and NearestPage divides by 1.
            return content != null ? content.rect.width / pageCount : 0f;
        }

        private float HiddenWidth()
        {
            return content != null ? content.rect.width - viewRect.rect.width : 0f;
        }

        #endregion

        #region Dragging

        public override void OnBeginDrag(PointerEventData eventData)
        {
            // A non-interactive rect starts no drag, so any snap in progress keeps running.
            if (!isInteractive)
            {
                return;
            }

            isSnapping = false;
            base.OnBeginDrag(eventData);
        }

        public override void OnDrag(PointerEventData eventData)
        {
            if (isInteractive)
            {
                base.OnDrag(eventData);
            }
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            // The base end-drag runs even when not interactive, so ScrollRect always finishes its
            // drag handling.
            base.OnEndDrag(eventData);
            if (!isInteractive)
            {
                return;
            }

            // ChangePage has already raised PageChangedEvent, so the old index is kept to fire the
            // gesture event only when the index really changed.
            int previousPage = CurrentPageIndex;
            ChangePage(NearestPage());
            MoveToPage(false);

            EventHandler handler = PageChangedWithGestureEvent;
            if (CurrentPageIndex != previousPage && handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Per frame

        protected override void LateUpdate()
        {
            if (isSnapping)
            {
                snapTime += Time.unscaledDeltaTime;
                // t runs from 0 to 1 over snapDuration. For example, 0.1 s into a 0.25 s snap from
                // 0 to 0.5 gives t 0.4 and position 0.2.
                float t = snapDuration > 0f ? Mathf.Clamp01(snapTime / snapDuration) : 1f;
                horizontalNormalizedPosition = Mathf.Lerp(snapStart, snapTarget, t);
                isSnapping = t < 1f;
            }

            // The base ScrollRect update runs every frame, after any snap position has been set.
            base.LateUpdate();
        }

        #endregion
    }
}
