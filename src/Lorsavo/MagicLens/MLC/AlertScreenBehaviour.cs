/*
 * Shows a headline and long text in a container over a dimmed background, animated by a Fader
 * built in Awake. Show fills both texts, starts the fade-in and activates both objects, while Hide
 * and the OK button only start a fade-out. Every fade event from either direction goes to
 * HandleFadeEvent, which scales the container and dims the background; the objects are deactivated
 * only once the fade reports FadedOut.
 */
namespace Lorsavo.MagicLens.MLC
{
    using Lorsavo.MagicLens.Core.IoC;
    using Lorsavo.MagicLens.Core.UnityUtils;
    using Lorsavo.MagicLens.Experience.ObjectFader;

    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// A screen which can be used to show long text (e.g. terms and conditions).
    /// </summary>
    public class AlertScreenBehaviour : MonoBehaviourWithLogger
    {
        [SerializeField]
        private GameObject background;
        private Image backgroundImage;

        [SerializeField]
        private GameObject container;

        [SerializeField]
        private Text headline = null;

        [SerializeField]
        private Text info = null;

        [SerializeField]
        private Button ok = null;

        [SerializeField]
        private AnimationCurve testAnimationCurve;

        [Inject]
        protected IUnityProvider unityProvider;

        private bool isSwitchUser;

        private Fader fader;

        public void Show(string title, string text)
        {
            this.headline.text = title;
            this.info.text = text;
            this.fader.FadeIn();
            this.container.SetActive(true);
            this.background.SetActive(true);
        }

        public void Hide()
        {
            this.fader.FadeOut();
        }

        private void HideFinally()
        {
            this.container.SetActive(false);
            this.background.SetActive(false);
            // Restores the full 0.7 dim after the fade drove it toward zero.
            this.backgroundImage.color = new Color(0, 0, 0, 0.7f);
        }

        private void Awake()
        {
            // Injection must come first, since Fader.Create below receives unityProvider.
            IoCContainer.Instance.BuildUp(this);
            this.backgroundImage = this.background.GetComponent<Image>();
            this.ok.onClick.AddListener(HandleOkButtonClick);
            this.fader = Fader.Create(this.testAnimationCurve, this.unityProvider);
            this.fader.SetFaderValue(FadeState.FadedOut);
            this.fader.FadeInEvent += HandleFadeEvent;
            this.fader.FadeOutEvent += HandleFadeEvent;
            // Starting from FadedOut and fading out leaves the screen hidden until Show is called.
            this.Hide();
        }

        private void HandleFadeEvent(object sender, FadeEventArgs e)
        {
            RectTransform containerTransform = this.container.transform as RectTransform;
            containerTransform.localScale = (Vector3.one * e.FadeValue);
            // Alpha is 0.7 times the fade value, e.g. a value of 0.5 gives a half-scale container
            // and alpha 0.35.
            this.backgroundImage.color = new Color(0, 0, 0, (e.FadeValue * 0.7f));
            if (e.FadeState == FadeState.FadedOut)
            {
                this.HideFinally();
            }
        }

        private void HandleOkButtonClick()
        {
            Hide();
        }
    }
}
