using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Lorsavo.MagicLens.Experience.UI
{
    /// <summary>
    /// A horizontal progress bar the user can seek on: its fill shows the progress; pressing or dragging on the bar
    /// moves the progress to the finger and raises <see cref="SliderChangedEvent"/>.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class ProgressSlider : UIBehaviour, IPointerDownHandler, IDragHandler
    {
        /// <summary>
        /// The fill, stretched from the bar's left edge to the progress.
        /// </summary>
        [SerializeField]
        private RectTransform fill;

        public event EventHandler<SliderEventArgs> SliderChangedEvent;

        public void SetProgress(float progress)
        {
            if (fill != null)
            {
                fill.anchorMin = new Vector2(0f, fill.anchorMin.y);
                fill.anchorMax = new Vector2(Mathf.Clamp01(progress), fill.anchorMax.y);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Seek(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Seek(eventData);
        }

        /// <summary>
        /// The progress under the pointer: its screen point mapped into the bar's rectangle through the event's camera.
        /// </summary>
        private void Seek(PointerEventData eventData)
        {
            RectTransform bar = (RectTransform)transform;
            Vector2 point;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(bar, eventData.position, eventData.pressEventCamera, out point);
            float progress = Mathf.InverseLerp(bar.rect.xMin, bar.rect.xMax, point.x);

            SetProgress(progress);

            EventHandler<SliderEventArgs> handler = SliderChangedEvent;
            if (handler != null)
            {
                handler(this, new SliderEventArgs(progress));
            }
        }
    }
}
