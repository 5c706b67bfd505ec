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

        private Fader testFader;

        public void Show(string title, string text)
        {
            this.headline.text = title;
            this.info.text = text;
            this.testFader.FadeIn();
            this.container.SetActive(true);
            this.background.SetActive(true);
        }

        public void Hide()
        {
            this.testFader.FadeOut();
        }

        private void HideFinally()
        {
            this.container.SetActive(false);
            this.background.SetActive(false);
            this.backgroundImage.color = new Color(0, 0, 0, 0.7f);
        }

        private void Awake()
        {
            IoCContainer.Instance.BuildUp(this);
            this.backgroundImage = this.background.GetComponent<Image>();
            this.ok.onClick.AddListener(HandleOkButtonClick);
            this.testFader = Fader.Create(this.testAnimationCurve, this.unityProvider);
            this.testFader.SetFaderValue(FadeState.FadedOut);
            this.testFader.FadeInEvent += ConnectionFader_FadeEvent;
            this.testFader.FadeOutEvent += ConnectionFader_FadeEvent;
            this.Hide();
        }

        private void ConnectionFader_FadeEvent(object sender, FadeEventArgs e)
        {
            RectTransform temp = this.container.transform as RectTransform;
            temp.localScale = (Vector3.one * e.FadeValue);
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
