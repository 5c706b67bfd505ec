/*
 * Per-button helper owned by a HeaderButtonGroup that fades the button in and out and slides it to
 * the horizontal slot the group computes. Fading drives the alpha of the button image from a fader
 * created in Awake after dependency injection, and deactivates the object once fully faded out.
 * SetHeaderButtonGroup must run before Show, Hide or AnimatePosition, as they read the group's
 * animation time and the button.
 */
using System.Collections;
using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Core.UnityUtils;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsavo.MagicLens.MLC.UI
{
    public class HeaderButtonAnimation : MonoBehaviourWithLogger
    {
        [Inject]
        protected IUnityProvider unityProvider;

        private Button button;
        private HeaderButtonGroup headerButtonGroup;
        private Fader showHideFader;
        private Coroutine animatePositionCoroutine;

        public void SetHeaderButtonGroup(HeaderButtonGroup headerButtonGroup, Button button)
        {
            this.headerButtonGroup = headerButtonGroup;
            this.button = button;
        }

        public void Show()
        {
            this.gameObject.SetActive(true);
            showHideFader.FadeIn(this.headerButtonGroup.AnimationTime);
        }

        public void Hide()
        {
            showHideFader.FadeOut(this.headerButtonGroup.AnimationTime);
        }

        public void AnimatePosition()
        {
            // Skipped while inactive or while a slide is already running, so at most one slide
            // runs per button.
            if (!this.gameObject.activeSelf || animatePositionCoroutine != null)
            {
                return;
            }

            animatePositionCoroutine = StartCoroutine(this.AnimatePositionAsync());
        }

        private void Awake()
        {
            IoCContainer.Instance.BuildUp(this);

            showHideFader = Fader.Create(this.unityProvider);
            showHideFader.FadeInEvent += this.HandleShowHideFader;
            showHideFader.FadeOutEvent += this.HandleShowHideFader;
        }

        private void OnDisable()
        {
            // Deactivating the object stops its coroutines, so the handle is cleared to let
            // AnimatePosition start a new slide later.
            animatePositionCoroutine = null;
        }

        private void HandleShowHideFader(object sender, FadeEventArgs e)
        {
            var buttonColor = this.button.image.color;
            buttonColor.a = e.FadeValue;
            this.button.image.color = buttonColor;

            if (e.FadeState == FadeState.FadedOut) { this.gameObject.SetActive(false); }
        }

        private IEnumerator AnimatePositionAsync()
        {
            // Waits one frame before measuring the target.
            yield return null;
            var duration = this.headerButtonGroup.AnimationTime;
            var buttonTransform = this.button.GetComponent<RectTransform>();
            var velocity = 0f;
            var currentPosition = buttonTransform.anchoredPosition;
            var targetPositionX = this.headerButtonGroup.ComputeButtonPosition(this.button);
            while (Mathf.Abs(currentPosition.x - targetPositionX) >= 0.01f)
            {
                // The target is recomputed each frame, so the slide follows slot changes made
                // mid-animation; the animation time serves as SmoothDamp's smooth time.
                targetPositionX = this.headerButtonGroup.ComputeButtonPosition(this.button);
                currentPosition.x = Mathf.SmoothDamp(currentPosition.x, targetPositionX, ref velocity, duration);
                buttonTransform.anchoredPosition = currentPosition;
                yield return null;
            }

            // Once within 0.01 of the target, the button snaps exactly onto it.
            currentPosition.x = targetPositionX;
            buttonTransform.anchoredPosition = currentPosition;
            animatePositionCoroutine = null;
        }
    }
}
