using Lorsavo.MagicLens.Core.IoC;
using Lorsavo.MagicLens.Experience.ObjectFader;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Lorsavo.MagicLens.Experience.Scene
{
    /// <summary>
    /// Fades the scene out under a cover and then loads another engine scene. It makes itself known to the
    /// MatchMaker, where the scripts that need it find it.
    /// </summary>
    public class SceneFader : MonoBehaviour
    {
        /// <summary>A full-screen cover, transparent while the scene shows.</summary>
        [SerializeField]
        private CanvasGroup fadeCover;

        [SerializeField]
        private float fadeDuration = 0.5f;

        [Inject]
        protected MatchMaker matchMaker;

        private Fader fader;

        private void Awake()
        {
            IoCContainer.Instance.BuildUp(this);
            fadeCover.alpha = 0f;
            fader = Fader.Create(this);
            fader.FadeInEvent += (sender, e) => fadeCover.alpha = e.FadeValue;
            matchMaker.AddModule(this);
        }

        /// <summary>Fades the cover in, then loads the engine scene of that name.</summary>
        public void FadeToScene(string sceneName)
        {
            fader.FadeIn(fadeDuration, () => SceneManager.LoadScene(sceneName));
        }
    }
}
