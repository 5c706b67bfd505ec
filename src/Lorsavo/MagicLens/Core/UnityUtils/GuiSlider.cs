using UnityEngine;

namespace Lorsavo.MagicLens.Core.UnityUtils
{
    /// <summary>
    /// Slides a UI element out of its place (by its own size in the given direction) and back in.
    /// It starts shown, where it is laid out.
    /// </summary>
    public class GuiSlider : MonoBehaviour
    {
        #region Serialized Unity Fields

        [SerializeField]
        private Vector2 direction = Vector2.up;

        [SerializeField]
        private float duration = 0.3f;

        #endregion

        #region Fields

        private RectTransform rectTransform;
        private Vector2 shownPosition;
        private float value = 1f;
        private float target = 1f;
        private float delay;
        private float waited;

        #endregion

        #region Public Methods

        /// <summary>
        /// Waits the given seconds before each slide starts.
        /// </summary>
        public void SetDelay(float seconds)
        {
            delay = seconds;
        }

        public void Show()
        {
            SlideTo(1f);
        }

        public void Hide()
        {
            SlideTo(0f);
        }

        #endregion

        #region Private Methods

        private void Awake()
        {
            rectTransform = (RectTransform)transform;
            shownPosition = rectTransform.anchoredPosition;
        }

        private void SlideTo(float shown)
        {
            target = shown;
            waited = 0f;
        }

        private void Update()
        {
            if (value == target)
            {
                return;
            }
            if (waited < delay)
            {
                waited += Time.deltaTime;
                return;
            }
            float step = duration > 0f ? Time.deltaTime / duration : 1f;
            value = target > value ? Mathf.Min(target, value + step) : Mathf.Max(target, value - step);
            rectTransform.anchoredPosition = shownPosition + Vector2.Scale(direction, rectTransform.rect.size) * (1f - value);
        }

        #endregion
    }
}
