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
            Seek(eventData.position);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Seek(eventData.position);
        }

        /// <summary>
        /// The progress under a screen point: overlay canvases place world points on screen pixels.
        /// </summary>
        private void Seek(Vector2 screenPosition)
        {
            Vector3[] corners = new Vector3[4];
            ((RectTransform)transform).GetWorldCorners(corners);
            float progress = Mathf.InverseLerp(corners[0].x, corners[2].x, screenPosition.x);

            SetProgress(progress);

            EventHandler<SliderEventArgs> handler = SliderChangedEvent;
            if (handler != null)
            {
                handler(this, new SliderEventArgs(progress));
            }
        }
    }
}
